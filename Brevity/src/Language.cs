/*
 * Holds one language's identity (ISO names, English name, LanguageID and noun-gender scheme)
 * together with its LemmaBoss and CultureBoss, and answers questions derived from them. The Is
 * properties and AllowYAsVowel are fixed tests on ID, the Uses properties test NounGender, and the
 * Has properties guard against a missing LemmaBoss. Inflection substitutions map a part-of-speech
 * name as written to the name used for inflection. GetInflectionSubstitution resolves a single
 * name, and GetInflectionTypeList merges both sides of every mapping into the inflector's list.
 */
using System.Globalization;
using System.Collections.Generic;

namespace Brevity {
    public class Language {
        public string ISOName { get; set; } = null;
        public string BaseISOName { get; set; } = null;
        public string EnglishName { get; set; } = null;
        /// <summary>
        /// True only when a LemmaBoss exists and holds at least one parteme.
        /// </summary>
        public bool HasSenses {
            get {
                if (LemmaBoss == null || LemmaBoss.PartemeCount <= 0) {
                    return false;
                }
                return true;
            }
        }
        public bool HasInflector {
            get {
                if (LemmaBoss == null || LemmaBoss.Inflector == null) {
                    return false;
                }
                return true;
            }
        }

        public bool HasPhonologyInflector {
            get {
                if (LemmaBoss == null || LemmaBoss.PhonologyInflector == null) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only the plain English ID counts here; the regional English IDs accepted by IsEnglish do
        /// not.
        /// </summary>
        public bool IsNative {
            get {
                return ID == LanguageID.English;
            }
        }
        /// <summary>
        /// True for all four English IDs plus Swedish, Norwegian and Danish.
        /// </summary>
        public bool AllowYAsVowel {
            get {
                if (IsEnglish || ID == LanguageID.Swedish || ID == LanguageID.Norwegian || ID == LanguageID.Danish) {
                    return true;
                }
                return false;
            }
        }
        public bool IsEnglish {
            get {
                if (ID == LanguageID.English || ID == LanguageID.English_AU || ID == LanguageID.English_NZ || ID == LanguageID.English_UK) {
                    return true;
                }
                return false;
            }
        }
        public bool IsGerman {
            get {
                if (ID == LanguageID.German) {
                    return true;
                }
                return false;
            }
        }
        public bool IsDutch {
            get {
                if (ID == LanguageID.Dutch) {
                    return true;
                }
                return false;
            }
        }
        public bool IsSpanish {
            get {
                if (ID == LanguageID.Spanish || ID == LanguageID.Spanish_Castilian) {
                    return true;
                }
                return false;
            }
        }
        public bool IsFrench {
            get {
                if (ID == LanguageID.French) {
                    return true;
                }
                return false;
            }
        }
        public bool IsSwedish {
            get {
                if (ID == LanguageID.Swedish) {
                    return true;
                }
                return false;
            }
        }
        public bool IsNorwegian {
            get {
                if (ID == LanguageID.Norwegian) {
                    return true;
                }
                return false;
            }
        }
        public bool IsDanish {
            get {
                if (ID == LanguageID.Danish) {
                    return true;
                }
                return false;
            }
        }

        public bool UsesMaleFemaleNeuter {
            get {
                return NounGender == NounGenderEnum.MasculineFeminineNeuter;
            }
        }

        public bool UsesCommonNeuter {
            get {
                return NounGender == NounGenderEnum.CommonNeuter;
            }
        }
        /// <summary>
        /// Any scheme other than None or Unknown counts, including the two schemes tested above.
        /// </summary>
        public bool UsesGenders {
            get {
                if (NounGender == NounGenderEnum.None || NounGender == NounGenderEnum.Unknown) {
                    return false;
                }
                return true;
            }
        }
        public bool IsProblematic {
            get {
                if (ID == LanguageID.Hindi || ID == LanguageID.Bengali || ID == LanguageID.Punjabi || ID == LanguageID.Urdu) {
                    return true;
                }
                return false;
            }
        }
        public bool IsBadLanguage {
            get {
                return ID == LanguageID.BadLanguage;
            }
        }
        public LanguageID ID { get; set; } = LanguageID.Unknown;
        public LemmaBoss LemmaBoss { get; set; } = null;
        /// <summary>
        /// Both indices start at -1, and the constructor sets them to -1 again.
        /// </summary>
        public int SenseIndex { get; set; } = -1;
        public int SymbolIndex { get; set; } = -1;
        /// <summary>
        /// A non-empty BaseISOName takes priority over ISOName. CultureInfo.GetCultureInfo throws
        /// for a name it does not recognise, so the chosen name must be a valid culture name.
        /// </summary>
        public CultureInfo CultureInfo {
            get {
                if (!string.IsNullOrEmpty(BaseISOName)) {
                    return CultureInfo.GetCultureInfo(BaseISOName);
                }
                return CultureInfo.GetCultureInfo(ISOName);
            }
        }
        public CultureBoss CultureBoss { get; set; } = null;
        public NounGenderEnum NounGender { get; set; } = NounGenderEnum.None;

        /// <summary>
        /// Created on the first AddInflectionSubstitution call; while it is null, no substitutions
        /// exist.
        /// </summary>
        public Dictionary<string, string> InflectionSubstitutionDictionary { get; set; } = null;

        public Language(string isoName, string englishName, LanguageID id, NounGenderEnum nounGender) {
            ISOName = isoName;
            EnglishName = englishName;
            ID = id;
            NounGender = nounGender;
            SenseIndex = -1;
            SymbolIndex = -1;
        }

        public void AddInflectionSubstitution(string literalPOS, string effectivePOS) {
            if (InflectionSubstitutionDictionary == null)
                InflectionSubstitutionDictionary = new Dictionary<string, string>();
            // The indexer is used rather than Add, so a repeated literalPOS replaces its earlier
            // mapping instead of throwing.
            InflectionSubstitutionDictionary[literalPOS] = effectivePOS;
        }

        /// <summary>
        /// Returns literalPOS unchanged when no dictionary exists, when it is null or empty, or
        /// when it has no mapping. Example: after AddInflectionSubstitution("a", "b"), the input
        /// "a" gives "b" and "c" gives "c".
        /// </summary>
        public string GetInflectionSubstitution(string literalPOS) {
            if (InflectionSubstitutionDictionary == null)
                return literalPOS;
            if (string.IsNullOrEmpty(literalPOS)) {
                return literalPOS;
            }
            if (InflectionSubstitutionDictionary.TryGetValue(literalPOS, out var effectivePOS)) {
                return effectivePOS;
            }
            return literalPOS;
        }

        public List<string> GetInflectionTypeList(bool includeRoots) {
            // LemmaBoss is read without a null check, so it must be set before this call.
            if (!LemmaBoss.HasInflector) {
                return new List<string>();
            }
            var result = LemmaBoss.Inflector.GetInflectionTypeList(includeRoots);
            // When substitutions exist, each key and value not already in the list is appended and
            // the whole list is sorted; otherwise the inflector's order is kept.
            if(InflectionSubstitutionDictionary != null) {
                foreach(var kvPair in InflectionSubstitutionDictionary) {
                    if (!result.Contains(kvPair.Key)) {
                        result.Add(kvPair.Key);
                    }
                    if (!result.Contains(kvPair.Value)) {
                        result.Add(kvPair.Value);
                    }
                }
                result.Sort();
            }
            return result;
        }

        public override string ToString()
        {
            // Example: an English name X with ISO name Y gives "X (Y)".
            return string.Format("{0} ({1})", EnglishName, ISOName);
        }
    }
}
