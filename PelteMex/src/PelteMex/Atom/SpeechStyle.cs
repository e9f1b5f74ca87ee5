/*
 * Holds the spoken attributes of a run of text and converts them between three forms: a
 * speechStyle markup tag (read by FromTag, written by ToString), the speech engine's opening tags,
 * and its closing tags. Chunks share SpeechStyle instances, and TextLine compares them by
 * reference to find where a style starts and whether two chunks may join. A copy made by Copy or
 * the copy constructor therefore counts as a different style from its source, even with equal
 * values.
 */
using System.Globalization;
using System.Text;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// How a run of text is spoken: voice tag, rate, pitch and volume (null when not set),
    /// emphasis, whisper, spelling out and the reading context.
    /// </summary>
    public class SpeechStyle
    {
        public string Voice;
        /// <summary>
        /// Rate, Pitch and Volume stay null when the tag had no such attribute or its value was not
        /// an integer; a null value writes no tag at all.
        /// </summary>
        public int? Rate;
        public int? Pitch;
        public int? Volume;
        public bool Emphasis;
        public bool Whisper;
        public bool Spell;
        public MPIContextType Context;

        public SpeechStyle()
        {
        }

        public SpeechStyle(SpeechStyle style)
        {
            Voice = style.Voice;
            Rate = style.Rate;
            Pitch = style.Pitch;
            Volume = style.Volume;
            Emphasis = style.Emphasis;
            Whisper = style.Whisper;
            Spell = style.Spell;
            Context = style.Context;
        }

        public static SpeechStyle Copy(SpeechStyle style)
        {
            // A null style copies to null, so callers can copy a chunk's style without checking it
            // first.
            return style == null ? null : new SpeechStyle(style);
        }

        public bool AnyStyles()
        {
            // False when nothing is set; TextLine then writes no engine tags for the style, not
            // even a reset.
            return !string.IsNullOrEmpty(Voice) || Rate.HasValue || Pitch.HasValue || Volume.HasValue ||
                Emphasis || Whisper || Spell || Context != MPIContextType.None;
        }

        /// <summary>
        /// Reads the attributes of a speechStyle markup tag.
        /// </summary>
        public static SpeechStyle FromTag(TextMarkupTag tag)
        {
            var style = new SpeechStyle();
            style.Voice = tag.Attribute("voice");
            style.Rate = Number(tag.Attribute("rate"));
            style.Pitch = Number(tag.Attribute("pitch"));
            style.Volume = Number(tag.Attribute("volume"));
            // A flag is set only when its attribute is exactly "1"; any other value, such as
            // "true", leaves it off.
            style.Emphasis = tag.Attribute("emph") == "1";
            style.Whisper = tag.Attribute("whisper") == "1";
            style.Spell = tag.Attribute("spell") == "1";
            // None is the fallback value given to TextConverter.Enum for the context.
            style.Context = TextConverter.Enum(tag.Attribute("context"), MPIContextType.None);
            return style;
        }

        /// <summary>
        /// The attributes of the speechStyle tag, e.g. " rate=2 emph=1".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Single quotes in the voice are escaped with a backslash so the value stays inside
            // its quotes. Numbers are written with the invariant culture, the same culture Number
            // uses to read them back.
            if (!string.IsNullOrEmpty(Voice)) sb.Append(" voice='").Append(Voice.Replace("'", @"\'")).Append('\'');
            if (Rate.HasValue) sb.Append(" rate=").Append(Rate.Value.ToString(CultureInfo.InvariantCulture));
            if (Pitch.HasValue) sb.Append(" pitch=").Append(Pitch.Value.ToString(CultureInfo.InvariantCulture));
            if (Volume.HasValue) sb.Append(" volume=").Append(Volume.Value.ToString(CultureInfo.InvariantCulture));
            if (Emphasis) sb.Append(" emph=1");
            if (Whisper) sb.Append(" whisper=1");
            if (Spell) sb.Append(" spell=1");
            if (Context != MPIContextType.None) sb.Append(" context=").Append(Context);
            return sb.ToString();
        }

        /// <summary>
        /// The speech engine's tags that start this style (after a reset to the defaults).
        /// </summary>
        public string GetSpeakingMarkup()
        {
            // The leading reset keeps settings of an earlier style from carrying into this one.
            // Note the engine's tag names: Rate is written as speed, and spell takes no value. For
            // example, Rate 3 with Spell gives {:reset}{:speed=3}{:spell}.
            var sb = new StringBuilder("{:reset}");
            if (!string.IsNullOrEmpty(Voice)) sb.Append("{:voice='").Append(Voice.Replace("'", @"\'")).Append("'}");
            if (Rate.HasValue) sb.Append("{:speed=").Append(Rate.Value.ToString(CultureInfo.InvariantCulture)).Append('}');
            if (Pitch.HasValue) sb.Append("{:pitch=").Append(Pitch.Value.ToString(CultureInfo.InvariantCulture)).Append('}');
            if (Volume.HasValue) sb.Append("{:volume=").Append(Volume.Value.ToString(CultureInfo.InvariantCulture)).Append('}');
            if (Emphasis) sb.Append("{:emph=1}");
            if (Whisper) sb.Append("{:whisper=1}");
            if (Spell) sb.Append("{:spell}");
            if (Context != MPIContextType.None) sb.Append("{:context=").Append(Context).Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// The tags that end this style, back to the defaults.
        /// </summary>
        public string GetSpeakingEndMarkup()
        {
            // Spelling is closed explicitly before the reset, pairing with the {:spell} that
            // GetSpeakingMarkup opened.
            return (Spell ? "{:endspell}" : "") + "{:reset}";
        }

        private static int? Number(string text)
        {
            int value;
            // int.TryParse fails on null, on non-numeric text and on values out of int range; for
            // example, "99999999999" gives null instead of throwing.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }
    }
}
