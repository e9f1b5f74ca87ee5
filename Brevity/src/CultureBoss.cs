using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Brevity;

namespace Brevity
{
    /// <summary>
    ///     CultureBoss
    ///     A class that helps you manage your languages, and sets of languages.
    ///     Historically, Language was a class in itself, but it's been refactored
    ///     into LanguageData and CultureBoss.
    ///     Since Language had accessors for nouns, prounouns, etc. and a LanguageData
    ///     object, I wanted to get CultureBoss to hold the lists, and keep Language
    ///     focused on a particular language.
    /// </summary>
    public class CultureBoss
    {
        #region Fields

        // These *Files are the file names used within the source/target folders.

        private const string InflectorFile         = "Inflector.Data";
        private const string PhonologyInflectorFile = "PhonologyInflector.Data";
        private const string SpellingFile          = "Spelling.Data";
        private const string PredictionFile        = "Prediction.Data";
        private const string SymbolateFile         = "Symbolate.Data";
        private const string LemmaFile            = "Lemmas.xml";

        // Folders hold the stateful data that we generate at the project level.
        // As distinguished from stateless files that sit in the XPlatLibrary resources.
        private string _sourceFolderPath;
        private string _userFolderPath;

        // Our collection of languages, indexed by ID.
        public List<Language> _languageList;

        // We will hold our languages in an array so they can be indexed by ID.
        private Language[] _languages;

        // We want to get Languages by their ISO and English names.
        private Dictionary<string, Language> _isoLanguageNameToLanguageDictionary;
        private Dictionary<string, Language> _englishLanguageNameToLanguageDictionary;

        // Key language roles we're tracking.
        private Language _currentLanguage;
        private Language _line1Language;
        private Language _line2Language;
        private Language _searchLanguage;

        // A collection of languages that, when indexed, helps us find translations
        // of given words, and helps us find the parteme that has a given sense
        // index.
        public List<Language> SenseLanguageList { get; set; }

        // For parteme symbols we need a collection of languages indexing the
        // .symbolate data.
        public List<Language> SymbolLanguageList { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// A way to get the LanguageModel object that's got us.
        /// </summary>
        public LanguageModel ParentModel { get; set; }

        /// <summary>
        /// Get/Set the current Language object
        /// </summary>
        public Language CurrentLanguage
        {
            get
            {
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
                // Every role setter reindexes immediately. Setting several roles in a row, as
                // Initialize does, reindexes once per assignment.
                ReIndexInUseLanguages();
            }
        }

        /// <summary>
        /// Get/Set the first tile languge object
        /// </summary>
        public Language Line1Language
        {
            get
            {
                return _line1Language;
            }
            set
            {
                _line1Language = value;
                ReIndexInUseLanguages();
            }
        }

        /// <summary>
        /// Get/Set a the second tile Language object
        /// </summary>
        public Language Line2Language
        {
            get
            {
                return _line2Language;
            }
            set
            {
                _line2Language = value;
                ReIndexInUseLanguages();
            }
        }

        /// <summary>
        /// Get/Set a the search Language object
        /// </summary>
        public Language SearchLanguage
        {
            get
            {
                return _searchLanguage;
            }
            set
            {
                _searchLanguage = value;
                ReIndexInUseLanguages();
            }
        }


        /// <summary>
        /// Set/Get the language selected by ID. This is what's persisted.
        /// </summary>
        public LanguageID CurrentLanguageID
        {
            get
            {
                // This throws NullReferenceException if CurrentLanguage is null. The setter stores
                // whatever GetLanguageFromLanguageID returns, which can be null for an empty slot.
                return this.CurrentLanguage.ID;
            }
            set
            {
                this.CurrentLanguage = this.GetLanguageFromLanguageID(value);
            }
        }

        /// <summary>
        /// Gets/Sets a Language according to where we are in the UI.
        /// This is often the language we get user input in (say, speech or keyboard),
        /// or the one associated with the upper tile.
        /// </summary>
        public Language ActiveLanguage
        {
            get
            {
                // Line1Language takes priority. CurrentLanguage is used only when no upper-tile
                // language is set.
                if (this.Line1Language != null)
                {
                    return this.Line1Language;
                }
                return this.CurrentLanguage;
            }
            set
            {
                // Setting ActiveLanguage changes only Line1Language. If the value is null, the
                // getter then falls back to CurrentLanguage.
                this.Line1Language = value;
            }
        }

        public Language DefaultLanguage
        {
            get
            {
                return this.CurrentLanguage;
            }
        }

        /// <summary>
        /// Get the current language, regardless of whether it's active, or native.
        /// </summary>
        public Language PrimaryLanguage
        {
            get
            {
                if (this.Line1Language != null)
                {
                    return this.Line1Language;
                }
                return this.CurrentLanguage;
            }
        }

        public Language NativeLanguage
        {
            get
            {
                // This is always the English entry, whatever the current or active language is.
                return this.GetLanguageFromLanguageID(LanguageID.English);
            }
        }

        /// <summary>
        /// What we should search for. May be different from the current language,
        /// (as if the user is in Spanish mode, but slaps a tile shared with English)
        /// </summary>
        public Language EffectiveSearchLanguage
        {
            get
            {
                // This currently returns SearchLanguage unchanged.
                return this.SearchLanguage;
            }
        }
        public List<Language> LanguageList { get { return this._languageList; } }

        public bool IsEnglish
        {
            get
            {
                // This throws NullReferenceException if both Line1Language and CurrentLanguage are
                // null.
                return this.ActiveLanguage.IsEnglish;
            }
        }


        #endregion

        #region Methods
        /// <summary>
        /// Constructor
        /// Initialize and load the language model.
        /// </summary>
        /// <param name="model"></param>
        public CultureBoss(LanguageModel model)
        {
            // ParentModel must be assigned before Initialize, because the role setters call
            // ReIndexInUseLanguages, which reads ParentModel.PartemeLazyIndexing.
            ParentModel = model;
            this.Initialize();
        }

        /// <summary>
        /// Initialize the core languages. 
        /// </summary>
        public void Initialize()
        {
            // Initialize the language dictionaries
            this._languageList = new List<Language>();
            _isoLanguageNameToLanguageDictionary = new Dictionary<string, Language>();
            _englishLanguageNameToLanguageDictionary = new Dictionary<string, Language>();

            // Define our core languages.
            _languages = new Language[45];
            AddLanguage("en-US", "English", LanguageID.English, NounGenderEnum.None, "en");
            AddLanguage("es-MX", "Spanish", LanguageID.Spanish, NounGenderEnum.MasculineFeminine, "es");
            AddLanguage("de", "German", LanguageID.German, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("fr", "French", LanguageID.French, NounGenderEnum.MasculineFeminine);
            AddLanguage("no", "Norwegian", LanguageID.Norwegian, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("nl", "Dutch", LanguageID.Dutch, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("pl", "Polish", LanguageID.Polish, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("pt", "Portuguese", LanguageID.Portuguese, NounGenderEnum.MasculineFeminine);
            AddLanguage("sv", "Swedish", LanguageID.Swedish, NounGenderEnum.CommonNeuter);

            AddLanguage("it", "Italian", LanguageID.Italian, NounGenderEnum.MasculineFeminine);
            AddLanguage("da", "Danish", LanguageID.Danish, NounGenderEnum.CommonNeuter);
            AddLanguage("ca", "Catalan", LanguageID.Catalan, NounGenderEnum.MasculineFeminine);
            AddLanguage("en-GB", "English (UK)", LanguageID.English_UK, NounGenderEnum.None);
            AddLanguage("fi", "Finnish", LanguageID.Finnish, NounGenderEnum.None);
            AddLanguage("hmn", "Hmong", LanguageID.Hmong, NounGenderEnum.None);
            AddLanguage("en-AU", "English (Australia)", LanguageID.English_AU, NounGenderEnum.None);
            AddLanguage("hu", "Hungarian", LanguageID.Hungarian, NounGenderEnum.None);
            AddLanguage("ru", "Russian", LanguageID.Russian, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("tr", "Turkish", LanguageID.Turkish, NounGenderEnum.None);
            AddLanguage("cs", "Czech", LanguageID.Czech, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("ko", "Korean", LanguageID.Korean, NounGenderEnum.None);
            AddLanguage("he", "Hebrew", LanguageID.Hebrew, NounGenderEnum.MasculineFeminine);
            AddLanguage("ar", "Arabic", LanguageID.Arabic, NounGenderEnum.MasculineFeminine);
            AddLanguage("ja", "Japanese", LanguageID.Japanese, NounGenderEnum.None);
            AddLanguage("zh-CHS", "Chinese (Simplified)", LanguageID.Chinese_Simplified, NounGenderEnum.None);
            AddLanguage("vi", "Vietnamese", LanguageID.Vietnamese, NounGenderEnum.None);
            AddLanguage("zh-CHT", "Chinese (Cantonese)", LanguageID.Chinese_Cantonese, NounGenderEnum.None);
            AddLanguage("sw", "Swahili", LanguageID.Swahili, NounGenderEnum.Unknown);
            AddLanguage("pt-BR", "Portuguese (Brazil)", LanguageID.Portuguese_Brazil, NounGenderEnum.MasculineFeminine);
            AddLanguage("tl", "Tagalog", LanguageID.Tagalog, NounGenderEnum.Unknown);
            AddLanguage("fa", "Farsi", LanguageID.Farsi, NounGenderEnum.None);
            AddLanguage("el", "Greek", LanguageID.Greek, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("uk", "Ukrainian", LanguageID.Ukrainian, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("sk", "Slovak", LanguageID.Slovak, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("hr", "Croatian", LanguageID.Croatian, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("sr", "Serbian", LanguageID.Serbian, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("af", "Afrikaans", LanguageID.Afrikaans, NounGenderEnum.None);
            AddLanguage("zu", "Zulu", LanguageID.Zulu, NounGenderEnum.Unknown);
            AddLanguage("es-ES", "Spanish (Castilian)", LanguageID.Spanish_Castilian, NounGenderEnum.MasculineFeminine);
            AddLanguage("en-NZ", "English (New Zealand)", LanguageID.English_NZ, NounGenderEnum.None);
            AddLanguage("hi", "Hindi", LanguageID.Hindi, NounGenderEnum.MasculineFeminine);
            AddLanguage("bn", "Bengali", LanguageID.Bengali, NounGenderEnum.None);
            AddLanguage("pa", "Punjabi", LanguageID.Punjabi, NounGenderEnum.MasculineFeminine);
            AddLanguage("ur", "Urdu", LanguageID.Urdu, NounGenderEnum.MasculineFeminine);
            AddLanguage("is", "Icelandic", LanguageID.BadLanguage, NounGenderEnum.MasculineFeminineNeuter);
            AddLanguage("ja2", "Japanese 2", LanguageID.BadLanguage, NounGenderEnum.None);
            AddLanguage("ja3", "Japanese 3", LanguageID.BadLanguage, NounGenderEnum.None);
            AddLanguage("mt", "Maltese", LanguageID.BadLanguage, NounGenderEnum.MasculineFeminine);
            AddLanguage("th", "Thai", LanguageID.BadLanguage, NounGenderEnum.None);
            AddLanguage("bar", "Barcode", LanguageID.BadLanguage, NounGenderEnum.None);
            AddLanguage("us1", "User Language 1", LanguageID.BadLanguage, NounGenderEnum.Unknown);
            AddLanguage("us2", "User Language 2", LanguageID.BadLanguage, NounGenderEnum.Unknown);
            AddLanguage("us3", "User Language 3", LanguageID.BadLanguage, NounGenderEnum.Unknown);
            AddLanguage("us4", "User Language 4", LanguageID.BadLanguage, NounGenderEnum.Unknown);
            AddLanguage("us5", "User Language 5", LanguageID.BadLanguage, NounGenderEnum.Unknown);

            // Set additional morphological information.
            this.SetGermanInfo();
            this.SetSpanishInfo();

            // Set our language roles.
            this.CurrentLanguage = this.GetLanguageFromISOLanguageName("en-US");
            this.Line1Language = this.CurrentLanguage;
            this.Line2Language = null;
            this.SearchLanguage = this.CurrentLanguage;

            // Set up our sense languages.
            this.ClearSymbolLanguages();
            this.SetSenseLanguages();
        }

        /// <summary>
        /// Add the language to our data structure.
        /// This separate function helps us deal with language aliases (which have more than one ISO spec).
        /// </summary>
        /// <param name="isoLanguageName"></param>
        /// <param name="englishLanguageName"></param>
        /// <param name="languageID"></param>
        /// <param name="nounGender"></param>
        public void AddLanguage(string isoLanguageName, string englishLanguageName, LanguageID languageID, NounGenderEnum nounGender)
        {
            this.AddLanguage(isoLanguageName, englishLanguageName, languageID, nounGender, null);
        }

        /// <summary>
        /// Add language with a given base language (for language aliases).
        /// </summary>
        /// <param name="isoLanguageName"></param>
        /// <param name="englishLanguageName"></param>
        /// <param name="languageID"></param>
        /// <param name="nounGender"></param>
        /// <param name="isoBaseLanguageName"></param>
        public void AddLanguage(string isoLanguageName, string englishLanguageName, LanguageID languageID, NounGenderEnum nounGender, string isoBaseLanguageName)
        {
            // Make the Language object
            var language = new Language(isoLanguageName, englishLanguageName, languageID, nounGender);
            this._languageList.Add(language);

            // Add this language to our language dictionaries.
            _isoLanguageNameToLanguageDictionary.Add(isoLanguageName, language);
            _englishLanguageNameToLanguageDictionary.Add(englishLanguageName, language);
            // The slot is the LanguageID cast to int. A later entry with the same ID replaces the
            // earlier one in this array only; the list and both dictionaries still keep every
            // entry.
            _languages[(int)languageID] = language;
            if (!string.IsNullOrEmpty(isoBaseLanguageName))
            {
                language.BaseISOName = isoBaseLanguageName;
                // The base name is a second key for the same object. With "en" registered for
                // "en-US", a lookup of "en" returns the en-US language.
                _isoLanguageNameToLanguageDictionary.Add(isoBaseLanguageName, language);
            }
        }

        /// <summary>
        /// Get a language by ISO name.
        /// </summary>
        /// <param name="isoLanguageName"></param>
        /// <returns></returns>
        public Language GetLanguageFromISOLanguageName(string isoLanguageName, bool fallbackToBaseLanguage = false)
        {
            // Every path out of this method returns either a registered Language or null; it never
            // lets an exception escape.
            try
            {
                if (string.IsNullOrEmpty(isoLanguageName) == true) {
                    return null;
                }

                Language languageData;
                if (this._isoLanguageNameToLanguageDictionary.TryGetValue(isoLanguageName, out languageData))
                {
                    return languageData;
                }
                if (fallbackToBaseLanguage)
                {
                    // This runs only after an exact match fails. For example, "en-CA" is not a
                    // key, but its TwoLetterISOLanguageName is "en", which resolves through the
                    // alias to en-US. A name that CultureInfo rejects throws, and the catch below
                    // turns that into null.
                    var ci = new CultureInfo(isoLanguageName);
                    if (this._isoLanguageNameToLanguageDictionary.TryGetValue(ci.TwoLetterISOLanguageName, out languageData))
                    {
                        return languageData;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error Getting ISO language Name: {e}");
                return null;
            }

            return null;
        }

        public Language GetLanguageFromEnglishLanguageName(string englishLanguageName)
        {
            Language languageData;
            // Matching is exact and case-sensitive, for example "English (UK)". A null name would
            // make TryGetValue throw, because this method has no guard.
            if (this._englishLanguageNameToLanguageDictionary.TryGetValue(englishLanguageName, out languageData))
            {
                return languageData;
            }
            return null;
        }

        /// <summary>
        /// Get a language by its ID (enumeration)
        /// </summary>
        /// <param name="languageID"></param>
        /// <returns></returns>
        public Language GetLanguageFromLanguageID(LanguageID languageID)
        {
            // There is no range check. The enum value is cast straight to an array index, so the
            // value must fall within the array's length.
            return (_languages[(int) languageID]);
        }

        /// <summary>
        /// Get the full list of languages
        /// </summary>
        /// <returns></returns>
        public List<Language> GetLanguageList()
        {
            List<Language> languageList = new List<Language>();

            foreach (Language language in this._languageList) {
                // Bilingual entries are left out of this copy. The underlying _languageList is not
                // changed.
                if (language.ID != LanguageID.Bilingual)
                {
                    languageList.Add(language);
                }
            }

            // The ordinal sort compares raw character codes, so "English" comes before "English
            // (Australia)", and uppercase letters sort before lowercase ones.
            languageList.Sort((language1, language2) => string.CompareOrdinal(language1.EnglishName, language2.EnglishName));
            return languageList;
        }

        /// <summary>
        /// Set the directory paths for runtime objects.
        /// </summary>
        /// <param name="sourceFolderPath"></param>
        /// <param name="userFolderPath"></param>
        public void SetCapabilities(string sourceFolderPath, string userFolderPath)
        {
            this._sourceFolderPath = sourceFolderPath;
            this._userFolderPath = userFolderPath;
        }

        /// <summary>
        /// Get the symbolate database path for this language (in the user data)
        /// </summary>
        /// <param name="language"></param>
        /// <returns>The PlayerRxUserData path</returns>
        public string GetSymbolatePath(Language language)
        {
            return this.GetUserPath(language, SymbolateFile);
        }

        /// <summary>
        /// Get the user path for a file in the appdata directory.
        /// Used for user repositioning.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetUserPath(Language language, string name)
        {
            if (language == null)
                language = this.CurrentLanguage;

            var path = Path.Combine(this._userFolderPath, language.EnglishName);
            path = Path.Combine(path, name);

            // User files are returned only if they already exist, so callers must handle null.
            // Path.Combine throws if SetCapabilities has not supplied a folder.
            if (File.Exists(path) == false)
            {
                return null;
            }

            return path;
        }

        /// <summary>
        /// Get the path to the prediction file
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetPredictionPath(Language language)
        {
            return this.GetSharedPath(language, PredictionFile, true);
        }

        /// <summary>
        /// Get the path to the spelling file
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetSpellingPath(Language language)
        {
            return this.GetSharedPath(language, SpellingFile, true);
        }

        /// <summary>
        /// Get the path to the lemma file, which holds most of the game data.
        /// </summary>
        /// <param name="language"></param>
        /// <param name="requireExistence"></param>
        /// <returns></returns>
        public string GetLemmaPath(Language language, bool requireExistence)
        {
            return this.GetSharedPath(language, LemmaFile, requireExistence);
        }

        /// <summary>
        /// Get the path to the inflector (morphology) file
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetInflectorPath(Language language)
        {
            return this.GetSharedPath(language, InflectorFile, true);
        }

        public string GetPhonologyInflectorPath (Language language)
        {
            return this.GetSharedPath (language, PhonologyInflectorFile, true);
        }

        /// <summary>
        /// Get the path to a shared resource file.
        /// Will be from the source directory, not the user directory. (Thus, "shared"!)
        /// </summary>
        /// <param name="language"></param>
        /// <param name="name"></param>
        /// <param name="requireExistence"></param>
        /// <returns></returns>
        public string GetSharedPath(Language language, string name, bool requireExistence)
        {
            if (language == null)
            {
                language = CurrentLanguage;
            }

            var path = Path.Combine(_sourceFolderPath, language.EnglishName);
            path = Path.Combine(path, name);

            // When requireExistence is false, the path is returned even if the file is absent.
            // GetLemmaPath passes this flag through from its caller.
            if (requireExistence && File.Exists(path) == false)
            {
                return null;
            }

            return path;
        }
        #endregion

        #region Part of Speech Stuff
        /// <summary>
        /// Returns true if the POS can be inflected.
        /// </summary>
        public static bool IsPartOfSpeechInflectable(PartOfSpeech pos)
        {
            switch (pos)
            {
                case PartOfSpeech.Noun:
                case PartOfSpeech.Verb:
                case PartOfSpeech.Adjective:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Map a part of speech to an enum type.
        /// Note: there currently isn't a mapping for gerund and pronoun.
        /// </summary>
        /// <param name="variant"></param>
        /// <returns></returns>
        public static PartOfSpeech POSFromVariant(string variant)
        {
            // Exact tags are matched first. Any tag not listed here falls through to the prefix
            // checks below.
            switch (variant) {
                case "VB":
                    return PartOfSpeech.Verb;
                case "VBZ":
                    return PartOfSpeech.Verb;
                case "VBD":
                    return PartOfSpeech.Verb;
                case "VBN":
                    return PartOfSpeech.Verb;
                case "VBG":
                    return PartOfSpeech.Verb;

                case "NN":
                    return PartOfSpeech.Noun;
                case "NNS":
                    return PartOfSpeech.Noun;
                case "NNV":
                    return PartOfSpeech.Noun;
                case "NNSV":
                    return PartOfSpeech.Noun;

                case "JJ":
                    return PartOfSpeech.Adjective;
                case "JJR":
                    return PartOfSpeech.Adjective;
                case "JJS":
                    return PartOfSpeech.Adjective;

                case "RB":
                    return PartOfSpeech.Adverb;

                case "CNTR":
                    return PartOfSpeech.Contraction;
                case "AUX":
                    return PartOfSpeech.Auxiliary;
                case "PN":
                    return PartOfSpeech.Pronoun;
                case "NUM":
                    return PartOfSpeech.Number;
                case "ART":
                    return PartOfSpeech.Article;
                default:
                    break;
            }

            // This check must stay ahead of the "NN" prefix test. Otherwise "NNPS" would map to
            // Noun instead of Other, while a tag like "NNX" still maps to Noun.
            if (variant.StartsWith("NNP")) {
                return PartOfSpeech.Other;
            }
            // A null variant passes the switch to its default branch and then throws here, on the
            // first StartsWith call.
            if (variant.StartsWith("VB")) {
                return PartOfSpeech.Verb;
            }
            if (variant.StartsWith("NN")) {
                return PartOfSpeech.Noun;
            }
            if (variant.StartsWith("JJ")) {
                return PartOfSpeech.Adjective;
            }
            if (variant.StartsWith("NUM")) {
                return PartOfSpeech.Number;
            }
            if (variant.StartsWith("ART")) {
                return PartOfSpeech.Article;
            }

            // Tags matching no exact case or prefix map to Other, never to Unknown.
            return PartOfSpeech.Other;
        }


        /// <summary>
        /// Is this "variant" tag a base variant?
        /// </summary>
        /// <param name="variant"></param>
        /// <returns></returns>
        public static bool IsBaseVariant(string variant)
        {
            // Only exact base tags count. "VBZ" or "NNS" return false even though POSFromVariant
            // maps them to a part of speech.
            return (variant == "VB" || variant == "JJ" || variant == "NN" || 
                variant == "AUX" || variant == "PN" || variant == "RB" || variant == "NUM" ||
                variant == "ART");
        }

        /// <summary>
        /// Get the base variant of this part of speech.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static string BaseVariantOf(PartOfSpeech pos)
        {
            switch (pos) {
                case PartOfSpeech.Noun:
                    return "NN";
                // Proper nouns share the plain noun base tag "NN", so this mapping cannot be
                // reversed back to ProperNoun.
                case PartOfSpeech.ProperNoun:
                    return "NN";
                case PartOfSpeech.Verb:
                    return "VB";
                case PartOfSpeech.Adjective:
                    return "JJ";
                case PartOfSpeech.Pronoun:
                    return "PN";
                case PartOfSpeech.Article:
                    return "ART";
                case PartOfSpeech.Number:
                    return "NUM";
                default:
                    // Adverb, Auxiliary and other parts of speech return null, even though
                    // IsBaseVariant accepts "RB" and "AUX".
                    return null;
            }
        }

        #endregion

        #region Part of Speech Names

        /// <summary>
        /// Get the simple name for the Claw POS, or null if unknown.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>

        // ReSharper disable once CyclomaticComplexity
        public static string GetClawTagFromPOS(PartOfSpeech pos)
        {
            switch (pos) {
                case PartOfSpeech.Noun:
                    return "NN";
                case PartOfSpeech.PluralNoun:
                    return "NNS";
                case PartOfSpeech.ProperNoun:
                    return "NN"; // Proper NN
                case PartOfSpeech.Verb:
                    return "VB";
                case PartOfSpeech.Adjective:
                    return "JJ";
                case PartOfSpeech.Pronoun:
                    return "PN";
                case PartOfSpeech.Article:
                    return "ART";
                case PartOfSpeech.Number:
                    return "NUM";
                case PartOfSpeech.VerbTense:
                    return null;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Get the part of speech enum from the metatag that represents the 
        /// </summary>
        /// <param name="posTagName"></param>
        /// <returns></returns>
        public static PartOfSpeech MapPOSTagNameToEnumeration(string posTagName)
        {
            // The keys are the exact display strings written by MapEnumerationToPOSTagName. Both
            // "VerbTense" and "Verb (Tense)" are accepted, and any unlisted string gives Unknown.
            switch (posTagName) {
                case "Adjective":
                    return PartOfSpeech.Adjective;
                case "Adverb":
                    return PartOfSpeech.Adverb;
                case "Article":
                    return PartOfSpeech.Article;
                case "Auxiliary":
                    return PartOfSpeech.Auxiliary;
                case "Conjunction":
                    return PartOfSpeech.Conjunction;
                case "Function":
                    return PartOfSpeech.Function;
                case "Interjection":
                    return PartOfSpeech.Interjection;
                case "Letter":
                    return PartOfSpeech.Letter;
                case "Mixed":
                    // Mixed and Negative collapse to Other, so converting back with
                    // MapEnumerationToPOSTagName does not restore the original string.
                    return PartOfSpeech.Other; // Mixed?
                case "Negative":
                    return PartOfSpeech.Other; // Negative?
                case "Noun":
                    return PartOfSpeech.Noun;
                case "Noun (Plural)":
                    return PartOfSpeech.PluralNoun;
                case "Noun (Proper)":
                    return PartOfSpeech.ProperNoun;
                case "Noun + Verb":
                    return PartOfSpeech.Noun; // Noun + Verb
                case "Number":
                    return PartOfSpeech.Number;
                case "Other":
                    return PartOfSpeech.Other;
                case "Phrase":
                    return PartOfSpeech.Phrase;
                case "Preposition":
                    return PartOfSpeech.Preposition;
                case "Pronoun":
                    return PartOfSpeech.Pronoun;
                case "Sentence":
                    return PartOfSpeech.Sentence;
                case "Song":
                    return PartOfSpeech.Song;
                case "Verb":
                    return PartOfSpeech.Verb;
                case "VerbTense":
                case "Verb (Tense)":
                    return PartOfSpeech.VerbTense;
                default:
                    return PartOfSpeech.Unknown;
            }
        }

        public void ReIndexInUseLanguages()
        {
            // Without lazy indexing, every language reloads its parteme indexes on every role
            // change.
            if (!ParentModel.PartemeLazyIndexing)
            {
                foreach (var language in this.LanguageList) { 
                    // Languages without a LemmaBoss are skipped by the null-conditional operators.
                    language?.LemmaBoss?.ReloadPartemeIndexes();
                }
                return;
            }

            // With lazy indexing, languages holding none of the four roles release their indexes
            // first, and then each role language reloads. A language that holds two roles is
            // reloaded twice.
            foreach (var language in this.LanguageList) {
                if (language != this.CurrentLanguage &&
                    language != this.SearchLanguage &&
                    language != this.Line1Language &&
                    language != this.Line2Language) {
                    language?.LemmaBoss?.ClearPartemeIndexes();
                }
            }
            this.CurrentLanguage?.LemmaBoss?.ReloadPartemeIndexes();
            this.SearchLanguage?.LemmaBoss?.ReloadPartemeIndexes();
            this.Line1Language?.LemmaBoss?.ReloadPartemeIndexes();
            this.Line2Language?.LemmaBoss?.ReloadPartemeIndexes();
        }

        /// <summary>
        /// This converts a part of speech enumeration to the string that we use to represent
        /// it in our PlayerRx meta file.
        /// Note that string used to be distinct from the ones we put into POSDictionary, so
        /// this function does a mapping to those other strings. They should probably all be
        /// one thing in the future for code clarity.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static string MapEnumerationToPOSTagName(PartOfSpeech pos)
        {
            switch (pos) {
                case PartOfSpeech.Unknown:
                    // Unknown is written as "???", which the reverse mapping reads back as Unknown
                    // through its default case.
                    return "???";
                case PartOfSpeech.Adjective:
                    return "Adjective";
                case PartOfSpeech.Adverb:
                    return "Adverb";
                case PartOfSpeech.Article:
                    return "Article";
                case PartOfSpeech.Auxiliary:
                    return "Auxiliary";
                case PartOfSpeech.Conjunction:
                    return "Conjunction";
                case PartOfSpeech.Function:
                    return "Function";
                case PartOfSpeech.Interjection:
                    return "Interjection";
                case PartOfSpeech.Letter:
                    return "Letter";

                case PartOfSpeech.Noun:
                    return "Noun";
                case PartOfSpeech.PluralNoun:
                    return "Noun (Plural)";
                case PartOfSpeech.ProperNoun:
                    return "Noun (Proper)";

                case PartOfSpeech.Number:
                    return "Number";
                case PartOfSpeech.Other:
                    return "Other";
                case PartOfSpeech.Phrase:
                    return "Phrase";
                case PartOfSpeech.Preposition:
                    return "Preposition";
                case PartOfSpeech.Pronoun:
                    return "Pronoun";
                case PartOfSpeech.Sentence:
                    return "Sentence";
                case PartOfSpeech.Song:
                    return "Song";
                case PartOfSpeech.Verb:
                    return "Verb";
                case PartOfSpeech.VerbTense:
                    return "Verb (Tense)";

                default:
                    // Parts of speech with no case here, such as Contraction, are written as
                    // "Other". Reading them back gives Other, not the original value.
                    return "Other";
            }
        }
        #endregion

        #region Information holders for specific languages
        public void SetGermanInfo()
        {
            Language language = this.GetLanguageFromISOLanguageName("de");
            if (language == null)
            {
                return;
            }

            // Each pair maps a source inflection tag to the tag whose data is used in its place.
            // For example, 1st and 3rd person past forms both resolve to the combined "13" tag.
            language.AddInflectionSubstitution("ARTSMN", "ART");
            language.AddInflectionSubstitution("NNNS", "NN");
            language.AddInflectionSubstitution("NNS", "NN");
            language.AddInflectionSubstitution("NNP", "NNPN");  //proper doesn't have a plural, so it must be changed to noun.
            language.AddInflectionSubstitution("NNGP", "NNP");
            language.AddInflectionSubstitution("NNAP", "NNP");
            language.AddInflectionSubstitution("NNDS", "NNAS");

            language.AddInflectionSubstitution("VBD1P", "VBD13P");
            language.AddInflectionSubstitution("VBD3P", "VBD13P");
            language.AddInflectionSubstitution("VBD1PJ", "VBD13PJ");
            language.AddInflectionSubstitution("VBD3PJ", "VBD13PJ");
            language.AddInflectionSubstitution("VBD1S", "VBD13S");
            language.AddInflectionSubstitution("VBD3S", "VBD13S");
            language.AddInflectionSubstitution("VBD1SJ", "VBD13SJ");
            language.AddInflectionSubstitution("VBD3SJ", "VBD13SJ");

            language.AddInflectionSubstitution("VBN1P", "VBN13P");
            language.AddInflectionSubstitution("VBN3P", "VBN13P");
            language.AddInflectionSubstitution("VBN1PJ", "VBN13PJ");
            language.AddInflectionSubstitution("VBN3PJ", "VBN13PJ");
            language.AddInflectionSubstitution("VBN1SJ", "VBN13SJ");
            language.AddInflectionSubstitution("VBN3SJ", "VBN13SJ");
        }

        public void SetSpanishInfo()
        {
            Language language = this.GetLanguageFromISOLanguageName("es-MX");
            if (language == null)
            {
                return;
            }

            // As with German, 1st and 3rd person singular forms are folded into a shared "13" tag.
            language.AddInflectionSubstitution("VBDI1S", "VBDI13S");
            language.AddInflectionSubstitution("VBDI3S", "VBDI13S");
            language.AddInflectionSubstitution("VBC1S", "VBC13S");
            language.AddInflectionSubstitution("VBC3S", "VBC13S");
            language.AddInflectionSubstitution("VBN1SJ", "VBN13SJ");
            language.AddInflectionSubstitution("VBN3SJ", "VBN13SJ");
            language.AddInflectionSubstitution("VBD1SJRA", "VBD13SJRA");
            language.AddInflectionSubstitution("VBD3SJRA", "VBD13SJRA");
        }

        /// <summary>
        /// Check if this token begins with a capital letter.
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public static bool IsCapitalized (string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }
            // Only the first character is tested, so "Hello" and "HELLO" both return true.
            // Char.IsUpper also accepts uppercase letters outside ASCII.
            return (Char.IsUpper (word [0]));
        }

        /// <summary>
        /// Check if the token looks like a number (all characters digits)
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static bool IsPositiveInteger (string entry)
        {
            if (string.IsNullOrEmpty(entry))
            {
                return false;
            }
            for (int i = 0; i < entry.Length; i++) {
                // Char.IsNumber accepts any Unicode numeric character, not only 0-9. Signs,
                // decimal points and spaces fail the test, and length is not limited, so a true
                // result does not guarantee the string parses as an int.
                if (!Char.IsNumber (entry [i])) {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region New Sense & Symbol Language Stuff

        /// <summary>
        /// An important index! This is what index into the sense index lists means for
        /// this particular language. Most callers should use language.SenseIndex. But
        /// ReIndexSenses and partemeIndexMaps really should rely on the ordering of this list,
        /// as the partemeIndexMaps static methods do.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public int GetSenseLanguageIndex(Language language)
        {
            // The value is -1 for any language that is not in SenseLanguageList.
            return language.SenseIndex;
        }

        /// <summary>
        /// Set the default sense language list (English only).
        /// </summary>
        public void SetSenseLanguages()
        {
            this.SetSenseLanguages((Language[])null);
        }

        /// <summary>
        /// Set the list of languages that are indexed by the sense index.
        /// </summary>
        /// <param name="languages"></param>
        public void SetSenseLanguages(Language[] languages)
        {
            this.SenseLanguageList = new List<Language>();

            // No sense index languages specified. Fall back to English.
            if (languages == null || languages.Length == 0)
            {
                // With null or empty input, the list is English alone, so English gets SenseIndex
                // 0.
                this.SenseLanguageList.Add(this.GetLanguageFromISOLanguageName("en-US"));
            }
            // Add the languages to the list.
            else
            {
                foreach (var language in languages)
                {
                    if (language == null)
                    {
                        // A null entry throws partway through, after the list has been replaced
                        // but before the indexes are renumbered.
                        throw new Exception("Cannot set null language");
                    }
                    this.SenseLanguageList.Add(language);
                }
            }

            // Remove the index for previously indexed stuff
            foreach (var language in this.LanguageList)
            {
                // Every language is reset before numbering, so a language dropped from the sense
                // list ends with SenseIndex -1 rather than a stale index.
                language.SenseIndex = -1;
            }

            // Enumerate the indices, setting into the language class.
            for (int i = 0; i < this.SenseLanguageList.Count; i++)
            {
                // A language listed twice keeps the index of its last position.
                this.SenseLanguageList[i].SenseIndex = i;
            }

            // Make sure our base language is set. If not, fall back to first sense
            if (this.ActiveLanguage == null || this.ActiveLanguage.SenseIndex < 0)
            {
                this.ActiveLanguage = this.SenseLanguageList[0];
            }
        }

        /// <summary>
        /// Set the list of languages by their ISO names.
        /// </summary>
        /// <param name="isoLanguageNames"></param>
        public void SetSenseLanguages(string[] isoLanguageNames)
        {
            Language[] languages = new Language[isoLanguageNames.Length];
            for (int i = 0; i < isoLanguageNames.Length; i++)
            {
                // Names are resolved through the normal lookup, so base aliases such as "en" are
                // accepted. The first unknown name throws before any sense state changes.
                languages[i] = this.GetLanguageFromISOLanguageName(isoLanguageNames[i]);
                if (languages[i] == null)
                {
                    throw new Exception("Unknown ISO language " + isoLanguageNames[i]);
                }
            }
            this.SetSenseLanguages(languages);
        }

        /// <summary>
        /// Get the language with a specific ISO name.
        /// </summary>
        /// <param name="isoLanguageName"></param>
        /// <returns></returns>
        public Language GetSenseLanguage(string isoLanguageName)
        {
            foreach (var language in this.SenseLanguageList)
            {
                // The comparison is exact and ordinal, so only the stored ISOName of a sense
                // language matches.
                if (language.ISOName == isoLanguageName)
                {
                    return language;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the sense language with a specific index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Language GetSenseLanguage(int index)
        {
            // Out-of-range indexes, including -1, return null rather than throwing.
            if (index >= 0 && index < this.SenseLanguageList.Count)
            {
                return this.SenseLanguageList[index];
            }
            return null;
        }

        /// <summary>
        /// Clear the list of symbolate languages used for parteme symbols (vega)
        /// </summary>
        public void ClearSymbolLanguages()
        {
            foreach (var language in this.LanguageList) {
                // Every SymbolIndex is reset to -1 before the list is emptied, so no language
                // keeps an index into an old list.
                language.SymbolIndex = -1;
            }
            this.SymbolLanguageList = new List<Language>();
        }

        /// <summary>
        /// Set a specific symbol langauge. If null, clear the symbol language list.
        /// </summary>
        /// <param name="language"></param>
        public void SetSymbolLanguage(Language language)
        {
            // Clear all languages
            if (language == null) {
                this.ClearSymbolLanguages();
            } else {
                // A single language is wrapped in a one-element array, so it always gets
                // SymbolIndex 0.
                Language[] languages = { language };
                this.SetSymbolLanguages(languages);
            }
        }

        /// <summary>
        /// Set the symbol languages by their actual objects.
        /// </summary>
        /// <param name="languages"></param>
        public void SetSymbolLanguages(Language[] languages)
        {
            // Set and clear the language list
            this.ClearSymbolLanguages();

            // No specified languages - set all available languages as default
            if (languages == null || languages.Length == 0) {
                // An empty or null request selects every registered language, in registration
                // order.
                this.SymbolLanguageList.AddRange(this.LanguageList);
            }
            // Add the specific languages
            else {
                foreach (var language in languages) {
                    if (language == null) {
                        throw new Exception("Cannot set null language");
                    }
                    this.SymbolLanguageList.Add(language);
                }
            }

            // Set the list indexes into the languages
            for (int i = 0; i < this.SymbolLanguageList.Count; i++) {
                // As with sense indexes, a language listed twice keeps the index of its last
                // position.
                this.SymbolLanguageList[i].SymbolIndex = i;
            }
        }

        /// <summary>
        /// Set the list of symbol languages by their ISO string names.
        /// </summary>
        /// <param name="isoLanguageNames"></param>
        public void SetSymbolLanguages(string[] isoLanguageNames)
        {
            Language[] languages = new Language[isoLanguageNames.Length];
            for (int i = 0; i < isoLanguageNames.Length; i++) {
                // The first unknown name throws before ClearSymbolLanguages runs, leaving the
                // existing symbol list unchanged.
                languages[i] = this.GetLanguageFromISOLanguageName(isoLanguageNames[i]);
                if (languages[i] == null) {
                    throw new Exception("Unknown ISO language " + isoLanguageNames[i]);
                }
            }
            this.SetSymbolLanguages(languages);
        }

        #endregion
    }
}
