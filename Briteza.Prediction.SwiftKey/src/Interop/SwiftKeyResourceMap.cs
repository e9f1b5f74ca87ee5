/*
 * Maps a requested language tag to a supported resource language code, or null when nothing
 * matches. GetSupportedLanguage normalises the tag through ConformToIso, then tries an exact match
 * in SupportedLanguagesHashSet, then the language part alone, and finally the default region that
 * CultureInvariantMap gives for that language. Both tables are static and shared by every call,
 * and the class keeps no other state.
 */
namespace Briteza.Prediction.SwiftKey.Interop
{
    using System.Collections.Generic;
    using System.Linq;

    internal class SwiftKeyResourceMap
    {
        /// <summary>
        /// Worked examples: "en-us" becomes "en_US" and is found directly; "fr-BE" becomes "fr_BE",
        /// which is absent, so its language part "fr" is resolved through the map to "fr_FR"; "no"
        /// maps to "nb_NO". An empty string or an unknown language falls through every step and
        /// yields null.
        /// </summary>
        public static string GetSupportedLanguage(string requestedLanguage)
        {
            // Attempt conversion to ISO 639-1
            var iso =  ConformToIso(requestedLanguage);

            // Attempt match by exact language, then by language ignoring region.
            if (SupportedLanguagesHashSet.Contains(iso))
            {
                // The normalised form is returned, not the caller's original spelling.
                return iso;
            }
            else
            {
                // Check to see if the language without region is supported.
                var hyphenated = iso.Split('_').First();
                if (SupportedLanguagesHashSet.Contains(hyphenated))
                {
                    return hyphenated;
                }

                // Try default language resolution for when a country code is provided on it's own.
                if (CultureInvariantMap.TryGetValue(hyphenated, out string result))
                {
                    // The region picked for a bare language is fixed by the map, so "es" resolves
                    // to "es_LA" and "pt" to "pt_BR".
                    return result;
                }

                // Not supported.
                return null;
            }
        }

        /// <summary>
        /// Hyphens are treated like underscores, the language part is lower-cased, and a region is
        /// upper-cased and kept only when there are exactly two parts. With three parts, such as
        /// "zh-Hant-TW", the region is dropped and only "zh" is returned.
        /// </summary>
        private static string ConformToIso(string language)
        {
            var components = language.Replace("-", "_").Split('_');
            var lang =  components[0].ToLowerInvariant();
            var region = components.Length == 2 ? components[1].ToUpperInvariant() : null;
            return region == null ? lang : $"{lang}_{region}";
        }

        /// <summary>
        /// Every entry uses the language_REGION casing that ConformToIso produces, which matters
        /// because this set uses the default case-sensitive string comparison.
        /// </summary>
        private static HashSet<string> SupportedLanguagesHashSet { get; set; } = new HashSet<string>
        {
            "af_ZA",
            "ar_SA",
            "az_AZ",
            "bg_BG",
            "bs_BA",
            "ca_ES",
            "cs_CZ",
            "da_DK",
            "de_DE",
            "el_GR",
            "en_AU",
            "en_CA",
            "en_GB",
            "en_US",
            "es_ES",
            "es_LA",
            "es_US",
            "et_EE",
            "eu_ES",
            "fa_IR",
            "fi_FI",
            "fr_CA",
            "fr_FR",
            "ga_IE",
            "gl_ES",
            "he_IL",
            "hg_IN",
            "hi_IN",
            "hr_HR",
            "hu_HU",
            "hy_AM",
            "id_ID",
            "is_IS",
            "it_IT",
            "jv_ID",
            "ka_GE",
            "kk_KZ",
            "ko_KR",
            "lt_LT",
            "lv_LV",
            "mk_MK",
            "ms_MY",
            "nb_NO",
            "nl_NL",
            "pl_PL",
            "pt_BR",
            "pt_PT",
            "ro_RO",
            "ru_RU",
            "sk_SK",
            "sl_SI",
            "sq_AL",
            "sr_RS",
            "su_ID",
            "sv_SE",
            "th_TH",
            "tl_PH",
            "tr_TR",
            "uk_UA",
            "ur_PK",
            "vi_VN"
        };

        /// <summary>
        /// Keys are bare lower-case language codes, and more than one key can share a target, as
        /// "no" and "nb" both give "nb_NO".
        /// </summary>
        private static IReadOnlyDictionary<string, string> CultureInvariantMap { get; set; } = new Dictionary<string, string>
        {
            { "af", "af_ZA" },
            { "ar", "ar_SA" },
            { "az", "az_AZ" },
            { "bg", "bg_BG" },
            { "bs", "bs_BA" },
            { "ca", "ca_ES" },
            { "cs", "cs_CZ" },
            { "da", "da_DK" },
            { "de", "de_DE" },
            { "el", "el_GR" },
            { "en", "en_US" },
            { "es", "es_LA" },
            { "et", "et_EE" },
            { "eu", "eu_ES" },
            { "fa", "fa_IR" },
            { "fi", "fi_FI" },
            { "fr", "fr_FR" },
            { "ga", "ga_IE" },
            { "gl", "gl_ES" },
            { "he", "he_IL" },
            { "hg", "hg_IN" },
            { "hi", "hi_IN" },
            { "hr", "hr_HR" },
            { "hu", "hu_HU" },
            { "hy", "hy_AM" },
            { "id", "id_ID" },
            { "is", "is_IS" },
            { "it", "it_IT" },
            { "jv", "jv_ID" },
            { "ka", "ka_GE" },
            { "kk", "kk_KZ" },
            { "ko", "ko_KR" },
            { "lt", "lt_LT" },
            { "lv", "lv_LV" },
            { "mk", "mk_MK" },
            { "ms", "ms_MY" },
            { "nb", "nb_NO" },
            { "no", "nb_NO" },
            { "nl", "nl_NL" },
            { "pl", "pl_PL" },
            { "pt", "pt_BR" },
            { "ro", "ro_RO" },
            { "ru", "ru_RU" },
            { "sk", "sk_SK" },
            { "sl", "sl_SI" },
            { "sq", "sq_AL" },
            { "sr", "sr_RS" },
            { "su", "su_ID" },
            { "sv", "sv_SE" },
            { "th", "th_TH" },
            { "tl", "tl_PH" },
            { "tr", "tr_TR" },
            { "uk", "uk_UA" },
            { "ur", "ur_PK" },
            { "vi", "vi_VN" }
        };
    }
}
