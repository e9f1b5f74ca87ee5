/*
 * Defines the fixed values exchanged with the native speech engine: option codes as static
 * readonly ushort fields, voice descriptors as strings, and the default audio format.
 * VE_VOICE_LANGUAGE also builds a case-insensitive map from the engine's three-letter language
 * codes to .NET culture names. Each static language property registers its code and culture name
 * through Get on the shared Instance while the type initializes, so the map is already full before
 * any call to ToNetLanguage reads it.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Tts.Nuance.Interop
{
	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_FREQUENCY
	{
		/// <summary>
		/// 8 kHz
		/// </summary>
		public static readonly ushort VE_FREQ_8KHZ = 8;
		/// <summary>
		/// 11 kHz
		/// </summary>
		public static readonly ushort VE_FREQ_11KHZ = 11;
		/// <summary>
		/// 16 kHz
		/// </summary>
		public static readonly ushort VE_FREQ_16KHZ = 16;
		/// <summary>
		/// 22 kHz
		/// </summary>
		public static readonly ushort VE_FREQ_22KHZ = 22;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_TYPE_OF_CHAR
	{
		/// <summary>
		/// These numbers are codes, not code-unit widths: UTF-8 is 2 even though its code unit is
		/// one byte, and no value here is 0.
		/// </summary>
		public static readonly ushort VE_TYPE_OF_CHAR_UTF16 = 1;
		public static readonly ushort VE_TYPE_OF_CHAR_UTF8 = 2;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_READMODE
	{
		/// <summary>
		/// Read modes are numbered from 1, so a zeroed ushort is not a valid read mode.
		/// </summary>
		public static readonly ushort VE_READMODE_SENT = 1;
		public static readonly ushort VE_READMODE_CHAR = 2;
		public static readonly ushort VE_READMODE_WORD = 3;
		public static readonly ushort VE_READMODE_LINE = 4;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_TEXTMODE
	{
		public static readonly ushort VE_TEXTMODE_STANDARD = 1;
		public static readonly ushort VE_TEXTMODE_SMS = 2;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_LIDSCOPE
	{
		/// <summary>
		/// From here on, the two-value option classes start at 0, so a zeroed ushort selects the
		/// first listed value.
		/// </summary>
		public static readonly ushort VE_LIDSCOPE_NONE = 0;
		public static readonly ushort VE_LIDSCOPE_USERDEFINED = 1;
	}

	//
	// This enum is related to the VE_CLMINFO struct.
	//
	public static class VE_LIDVOICESWITCH
	{
		public static readonly ushort VE_LIDVOICESWITCH_OFF = 0;
		public static readonly ushort VE_LIDVOICESWITCH_ON = 1;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_LIDMODE
	{
		/// <summary>
		/// This is the default LID mode. The system can return "unknown" as the LID decision.
		/// </summary>
		public static readonly ushort VE_LIDMODE_MEMORY_BIASED = 0;
		/// <summary>
		/// The system must decide the language of the input
		/// </summary>
		public static readonly ushort VE_LIDMODE_FORCED_CHOICE = 1;
	}

	//
	// This enum is used in functions: VE_SetParam().
	//
	public static class VE_MARKERMODE
	{
		/// <summary>
		/// Marker mode is a plain off/on pair, 0 and 1.
		/// </summary>
		public static readonly ushort VE_MRK_OFF = 0;
		public static readonly ushort VE_MRK_ON = 1;
	}

	//
	// This enum is used in functions: VE_Initialize().
	//
	public static class VE_INITMODE
	{
		/// <summary>
		/// Load the TTS libraries once and opens all needed databases 
		/// on the first call. The databases are closed only at 
		/// ve_uninitialize.
		/// </summary>
		public static readonly ushort VE_INITMODE_LOAD_ONCE_OPEN_ALL = 12;
		/// <summary>
		/// Standard initialization. Libraries may be loaded several
		/// times. Databases are opened at the first call and closed
		/// only at ve_uninitialize.
		/// </summary>
		public static readonly ushort VE_INITMODE_LOAD_OPEN_ALL_EACH_TIME = 3;
	}

	//
	// This enum is related to the VE_TTSVOICE struct.
	//
	public static class VE_VOICE_OPERATING_POINT
	{
		/// <summary>
		/// These classes hold strings instead of ushort codes, so they are matched as text rather
		/// than passed as numbers.
		/// </summary>
		public static readonly string VE_VOICE_OPERATING_POINT_HIGH = "embedded-high";
		public static readonly string VE_VOICE_OPERATING_POINT_PRO = "embedded-pro";
		public static readonly string VE_VOICE_OPERATING_POINT_COMPACT = "embedded-compact";
	}

	//
	// This enum is related to the VE_TTSSPEECHDB struct.
	//
	public static class VE_VOICE_GENDER
	{
		public static readonly string VE_VOICE_GENDER_FEMALE = "Female";
		public static readonly string VE_VOICE_GENDER_MALE = "Male";
	}

	//
	// This enum is related to the VE_TTSSPEECHDB struct.
	//
	public static class VE_VOICE_AGE
	{
		public static readonly string VE_VOICE_AGE_ADULT = "Adult";
		public static readonly string VE_VOICE_AGE_CHILD = "Child";
	}

	//
	// This enum is related to the VE_TTSSPEECHDB struct.
	//
	public static class VE_VOICE_AUDIO
	{
		/// <summary>
		/// Mono, 22050 samples per second at 16 bits gives 22050 × 1 × 2 = 44100 bytes of audio per
		/// second.
		/// </summary>
		public static readonly int VE_VOICE_AUDIO_NUM_CHANNELS = 1;
		public static readonly int VE_VOICE_AUDIO_SAMPLE_RATE = 22050;
		public static readonly int VE_VOICE_AUDIO_BITS_PER_SAMPLE = 16;
	}

    /// <summary>
    /// A singleton that turns engine language codes into .NET culture names. The static properties
    /// fill the map as they initialize, and callers either read a property directly or pass a code
    /// to ToNetLanguage.
    /// </summary>
    public class VE_VOICE_LANGUAGE
    {
        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "ENU" and "enu" find the same entry. The map is written
        /// only during type initialization and is only read after that.
        /// </summary>
        private readonly Dictionary<string, string> _nuanceToNetLanguageMap;

        /// <summary>
        /// Looks the code up case-insensitively and returns the empty string for an unknown code,
        /// for example "XYZ" gives "". A null code makes Dictionary.TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public string ToNetLanguage(string nuanceLanguage)
        {
            if (this._nuanceToNetLanguageMap.TryGetValue(nuanceLanguage, out var value))
                return value;
            return "";
        }

        /// <summary>
        /// Private, so Instance is the only map that exists and every property registers into it.
        /// </summary>
        private VE_VOICE_LANGUAGE()
        {
            this._nuanceToNetLanguageMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the code the first time it is seen, calling netLanguageFunc to get the culture
        /// name, and returns the stored value either way. The same call both registers the entry
        /// and supplies the property's value.
        /// </summary>
        private string Get(string nuanceLanguage, Func<string> netLanguageFunc)
        {
            if (!this._nuanceToNetLanguageMap.TryGetValue(nuanceLanguage, out var value))
            {
                value = netLanguageFunc();
                // Add cannot hit a duplicate key here because TryGetValue just missed. If a code
                // is registered twice, the second call returns the first value and its function
                // never runs.
                this._nuanceToNetLanguageMap.Add(nuanceLanguage, value);
            }
            return value;
        }

        /// <summary>
        /// Static property initializers run in textual order, so Instance must stay above every
        /// language property; if it were moved below them, Get would be called on null and the type
        /// initializer would fail.
        /// </summary>
        public static VE_VOICE_LANGUAGE Instance { get; } = new VE_VOICE_LANGUAGE();

        /// <summary>
        /// For example, AmericanEnglish below registers "ENU" and holds "en-US", and
        /// ToNetLanguage("enu") also returns "en-US".
        /// </summary>
        public static string Arabic { get; } = Instance.Get("ARW", () =>
        {
            return "ar";
        });

        /// <summary>
        /// Distinct codes can share one culture name, so the map cannot be inverted: ARW and ARG
        /// both give "ar".
        /// </summary>
        public static string ArabicGulf { get; } = Instance.Get("ARG", () =>
        {
            return "ar";
        });

        public static string AmericanEnglish { get; } = Instance.Get("ENU", () =>

        {
            return "en-US";
        });

        public static string ArgentinianSpanish { get; } = Instance.Get("SPA", () =>
        {
            return "es-AR";
        });

        public static string AustralianEnglish { get; } = Instance.Get("ENA", () =>
        {
            return "en-AU";
        });

        public static string Basque { get; } = Instance.Get("BAE", () =>
        {
            return "eu";
        });

        public static string BelgianDutch { get; } = Instance.Get("DUB", () =>
        {
            return "nl-BE";
        });

        public static string Bengali { get; } = Instance.Get("BEI", () =>
        {
            return "bn";
        });

        public static string Bhojpuri { get; } = Instance.Get("BHI", () =>
        {
            // Bhojpuri and Hindi both give "hi".
            return "hi";
        });

        public static string BrazilianPortuguese { get; } = Instance.Get("PTB", () =>
        {
            return "pt-BR";
        });

        public static string BritishEnglish { get; } = Instance.Get("ENG", () =>
        {
            return "en-GB";
        });

        public static string Bulgarian { get; } = Instance.Get("BGB", () =>
        {
            return "bg-BG";
        });

        public static string CanadianFrench { get; } = Instance.Get("FRC", () =>
        {
            return "fr-CA";
        });

        public static string Catalan { get; } = Instance.Get("CAE", () =>
        {
            return "ca";
        });

        public static string ChileanSpanish { get; } = Instance.Get("SPL", () =>
        {
            return "es-CL";
        });

        public static string ChineseMandarin { get; } = Instance.Get("MNC", () =>
        {
            return "zh-CN";
        });

        public static string ColumbianSpanish { get; } = Instance.Get("SPC", () =>
        {
            return "es-CO";
        });

        public static string Croation { get; } = Instance.Get("HRH", () =>
        {
            return "hr";
        });

        public static string Czech { get; } = Instance.Get("CZC", () =>
        {
            return "cs";
        });

        public static string Danish { get; } = Instance.Get("DAD", () =>
        {
            return "da";
        });

        /// <summary>
        /// Dongbei, Sichuanese, Shaanxi and Shanghainese all collapse to the neutral "zh", while
        /// Mandarin and Cantonese carry region tags.
        /// </summary>
        public static string Dongbei { get; } = Instance.Get("DOC", () =>
        {
            return "zh";
        });

        public static string Dutch { get; } = Instance.Get("DUN", () =>
        {
            return "nl";
        });

        public static string Farsi { get; } = Instance.Get("FAI", () =>
        {
            return "fa";
        });

        public static string Finnish { get; } = Instance.Get("FIF", () =>
        {
            return "fi";
        });

        public static string French { get; } = Instance.Get("FRF", () =>
        {
            return "fr";
        });

        public static string Galician { get; } = Instance.Get("GLE", () =>
        {
            return "gl";
        });

        public static string German { get; } = Instance.Get("GED", () =>
        {
            return "de";
        });

        public static string Greek { get; } = Instance.Get("GRG", () =>
        {
            return "el";
        });

        public static string Hebrew { get; } = Instance.Get("HEI", () =>
        {
            return "he";
        });

        public static string Hindi { get; } = Instance.Get("HII", () =>
        {
            return "hi";
        });

        public static string HongKongCantonese { get; } = Instance.Get("CAH", () =>
        {
            return "zh-HK";
        });

        public static string Hungarian { get; } = Instance.Get("HUH", () =>
        {
            return "hu";
        });

        public static string IndianEnglish { get; } = Instance.Get("ENI", () =>
        {
            return "en-IN";
        });

        public static string IrishEnglish { get; } = Instance.Get("ENE", () =>
        {
            return "en-IE";
        });

        public static string Indonesian { get; } = Instance.Get("IDI", () =>
        {
            return "id";
        });

        public static string Italian { get; } = Instance.Get("ITI", () =>
        {
            return "it";
        });

        public static string Japanese { get; } = Instance.Get("JPJ", () =>
        {
            return "ja";
        });

        public static string Kannada { get; } = Instance.Get("KAI", () =>
        {
            return "kn";
        });

        public static string Korean { get; } = Instance.Get("KOK", () =>
        {
            return "ko";
        });

        public static string Malay { get; } = Instance.Get("MSM", () =>
        {
            return "ms";
        });

        public static string Marathi { get; } = Instance.Get("MAI", () =>
        {
            return "mr";
        });

        public static string MexicanSpanish { get; } = Instance.Get("SPM", () =>
        {
            return "es-MX";
        });

        public static string Norwegian { get; } = Instance.Get("NON", () =>
        {
            return "nb-NO";
        });

        public static string Polish { get; } = Instance.Get("PLP", () =>
        {
            return "pl";
        });

        public static string Portuguese { get; } = Instance.Get("PTP", () =>
        {
            return "pt";
        });

        public static string Romanian { get; } = Instance.Get("ROR", () =>
        {
            return "ro";
        });

        public static string Russian { get; } = Instance.Get("RUR", () =>
        {
            return "ru";
        });

        public static string Sichuanese { get; } = Instance.Get("SIC", () =>
        {
            return "zh";
        });

        public static string Shaanxi { get; } = Instance.Get("SXC", () =>
        {
            return "zh";
        });

        public static string Shanghainese { get; } = Instance.Get("SHC", () =>
        {
            return "zh";
        });

        public static string Slovak { get; } = Instance.Get("SKS", () =>
        {
            return "sk";
        });

        /// <summary>
        /// Unlike the other English entries, this one gives the neutral "en" with no region.
        /// </summary>
        public static string ScottishEnglish { get; } = Instance.Get("ENS", () =>
        {
            return "en";
        });

        public static string SouthAfricanEnglish { get; } = Instance.Get("ENZ", () =>
        {
            return "en-ZA";
        });

        public static string Spanish { get; } = Instance.Get("SPE", () =>
        {
            return "es";
        });

        public static string Swedish { get; } = Instance.Get("SWS", () =>
        {
            return "sv";
        });

        public static string Tamil { get; } = Instance.Get("TAI", () =>
        {
            return "ta";
        });

        public static string TaiwaneseMandarin { get; } = Instance.Get("MNT", () =>
        {
            return "zh-TW";
        });

        public static string Telugu { get; } = Instance.Get("TEI", () =>
        {
            return "te";
        });

        public static string Thai { get; } = Instance.Get("THT", () =>
        {
            return "th";
        });

        public static string Turkish { get; } = Instance.Get("TRT", () =>
        {
            return "tr";
        });

        public static string Ukrainian { get; } = Instance.Get("UKU", () =>
        {
            return "uk";
        });

        public static string Valencian { get; } = Instance.Get("VAE", () =>
        {
            // A three-part tag with a variant subtag; the string is stored and returned exactly as
            // written.
            return "ca-ES-valencia";
        });

        public static string Vietnamese { get; } = Instance.Get("VIV", () =>
        {
            // A code is known to ToNetLanguage only if a property in this class registers it, so
            // adding a language means adding a property like this one.
            return "vi";
        });
    }
}
