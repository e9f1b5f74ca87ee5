/*
 * Manages the symbol libraries and the Brevity language model behind symbol and vocabulary search.
 * Initialize runs a fixed sequence: it loads the model and registers the two search providers,
 * opens a SymbolDataManager for each symbol file it keeps, checks the language setup, then reads
 * saved preferences into the LocalSearchBoss filters and sort order. Most search methods share the
 * single LocalSearchBoss. They set its term, type, language and filters before each search and
 * read its ResultList afterwards, so settings from one call stay in place until a later call
 * overwrites them. Image lookups go to the language model delegate when one is set, and otherwise
 * to the loaded libraries in list order. Close closes the libraries and the per-language symbolate
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.BrevitySearch;
using Brevity;
using PelteMex.Atom.Render;
using BrevitySearchResult = Brevity.SearchResult;
using BrevityResultOriginEnum = Brevity.ResultOriginEnum;

namespace PelteMex.LWData
{
    /// <summary>
    /// Holds the library list, the preference strings and the shared search boss that the methods
    /// below read and rewrite in place, so every search made through one instance changes state
    /// seen by the next.
    /// </summary>
    public class LanguageBoss : ISearchable
    {
        /// <summary>
        /// Suffix on a symbol identifier that asks for the monochrome frames.
        /// GetAdjustedSymbolIdentifier appends it when mono is on, IdentifierHasMonoMarker detects
        /// it, and CleanIdentifier strips it before record lookup, so 123.BW and 123 resolve to the
        /// same record.
        /// </summary>
        public const string MonoMarker = ".BW";

        /// <summary>
        /// Filled by LoadSymbolData in the order the provider returns files. That order decides
        /// which library wins when several hold the same identifier, because every lookup returns
        /// the first hit. Most members iterate it directly, so LoadSymbolData has to run before
        /// them.
        /// </summary>
        private List<SymbolDataManager> _symbolManagerList;
        /// <summary>
        /// Assigned only after a model has loaded, and Model and every boss property read through
        /// it.
        /// </summary>
        private BrevityConfig _brevityBase;

        // default library settings (conveniently, these are equal to sorted order)
        //legacy problem: these came in without a "Library:" prefix
        private const string DefaultLibrarySettings = "0-Library:PCS\\Sexuality|" +
                                                      "0-Library:PCS\\Country\\Australia|" +
                                                      "0-Library:PCS\\Country\\Austria|" +
                                                      "0-Library:PCS\\Country\\Brazil|" +
                                                      "0-Library:PCS\\Country\\Canada|" +
                                                      "0-Library:PCS\\Country\\Chile|" +
                                                      "0-Library:PCS\\Country\\Czech Republic|" +
                                                      "0-Library:PCS\\Country\\Denmark|" +
                                                      "0-Library:PCS\\Country\\Finland|" +
                                                      "0-Library:PCS\\Country\\France|" +
                                                      "0-Library:PCS\\Country\\Germany|" +
                                                      "0-Library:PCS\\Country\\Hungary|" +
                                                      "0-Library:PCS\\Country\\India|" +
                                                      "0-Library:PCS\\Country\\Israel|" +
                                                      "0-Library:PCS\\Country\\Italy|" +
                                                      "0-Library:PCS\\Country\\Japan|" +
                                                      "0-Library:PCS\\Country\\Mexico|" +
                                                      "0-Library:PCS\\Country\\Netherlands|" +
                                                      "0-Library:PCS\\Country\\New Zealand|" +
                                                      "0-Library:PCS\\Country\\Poland|" +
                                                      "0-Library:PCS\\Country\\Scotland|" +
                                                      "0-Library:PCS\\Country\\South Africa|" +
                                                      "0-Library:PCS\\Country\\Spain|" +
                                                      "0-Library:PCS\\Country\\Sweden|" +
                                                      "0-Library:PCS\\Country\\UK|" +
                                                      "0-Library:PCS\\Country\\UK-Newcastle|" +
                                                      "0-Library:PCS\\Safeguard|" +
                                                      "0-Library:Illustration\\Aphasia Cohort|" +
                                                      "0-Library:Special\\Gadget Illustrations|" +
                                                      "0-Library:Special\\System Symbols";

        /// <summary>
        /// Pipe-separated library switches as stored under SymbolLibrarySettings. Entries may start
        /// with 0- (off) or 1- (on), and entries without that prefix count as on. Null means no
        /// saved value and makes GetLibrarySettings use DefaultLibrarySettings.
        /// </summary>
        private string _symbolLibrarySettings;
        /// <summary>
        /// Preferred family order, with names separated by @@@. GetFamilyList uses it to pull the
        /// listed families to the front.
        /// </summary>
        private string _symbolOrderFamilies;

        /// <summary>
        /// After the setters run, these four values always carry their category prefix. A value of
        /// the form Category:X, such as Form:X, leaves that category out of the tertiary order
        /// list.
        /// </summary>
        private string _symbolOrderForm = "Form:Person";
        private string _symbolOrderGender = "Gender:Male";
        private string _symbolOrderAge = "Age:Child";
        private string _symbolOrderSkin = "Skin:Light";

        /// <summary>
        /// One SymbolatePrefs per language ID. LoadSymbolatePrefs opens each one on first need, and
        /// each stays open until Close.
        /// </summary>
        private Dictionary<LanguageID, SymbolatePrefs> _symbolatePrefs = new Dictionary<LanguageID, SymbolatePrefs>();

        /// <summary>
        /// Only stores the extension. The instance cannot search until Initialize has loaded the
        /// model and the libraries.
        /// </summary>
        public LanguageBoss(string libraryExtension)
        {
            LibraryExtension = libraryExtension;
        }

        // API

        public IEnumerable<SymbolDataManager> SymbolDataManagers => _symbolManagerList.AsReadOnly();

        /// <summary>
        /// Extension passed to the symbol file provider to pick library files. Initialize can
        /// replace the value given to the constructor.
        /// </summary>
        public string LibraryExtension { get; protected set; }

        // the brevity model
        public LanguageModel Model => _brevityBase?.Model;

        // the global symbol boss
        public SymbolBoss GlobalSymbolBoss => Model?.SymbolBoss;

        // the global sense boss
        public SenseBoss GlobalSenseBoss => Model.SenseBoss;

        // the tag boss
        public TagBoss TagBoss => Model.TagBoss;

        // the culture boss
        public CultureBoss CultureBoss => Model.CultureBoss;

        // the current lemma boss
        public LemmaBoss CurrentLemmaBoss => CultureBoss?.CurrentLanguage?.LemmaBoss;

        // the search lemma boss
        public LemmaBoss SearchLemmaBoss => CultureBoss?.SearchLanguage == null ? CultureBoss?.CurrentLanguage?.LemmaBoss : CultureBoss.SearchLanguage.LemmaBoss;

        // the Line1 lemma boss
        public LemmaBoss Line1LemmaBoss => CultureBoss?.Line1Language == null ? null : CultureBoss.Line1Language.LemmaBoss;

        // the Line2 lemma boss
        public LemmaBoss Line2LemmaBoss => CultureBoss?.Line2Language == null ? null : CultureBoss.Line2Language.LemmaBoss;

        // the "primary" (active or Line1) lemma boss
        public LemmaBoss ActiveLemmaBoss => Line1LemmaBoss == null ? CurrentLemmaBoss : Line1LemmaBoss;

        // the local search boss
        public SearchBoss LocalSearchBoss { get; private set; }

        // specifies whether to use mono or color images
        public bool UseMonoFlag { get; set; }

        // specifies the current maturity filter level
        public MaturityFilterEnum MaturityFilter { get; set; }

        // hook for advanced images
        internal ILanguageModelDelegate LanguageModelDelegate { get; set; }

        /// <summary>
        /// The getter first opens the active language's preferences if that has not happened yet,
        /// so the dictionary lookup always finds the key. Switching the active language adds
        /// another entry rather than replacing one.
        /// </summary>
        public SymbolatePrefs EffectiveSymbolatePrefs
        {
            get
            {
                LoadSymbolatePrefs();
                return _symbolatePrefs[CultureBoss.ActiveLanguage.ID];
            }
        }

        // code

        // initialize DataManager interfaces (after library scan)
        public void Initialize(ISymbolFileProvider symbolFileProvider, string libraryExtension)
        {
            // Order matters here. UpdateLanguage needs the model and the LocalSearchBoss that
            // LoadBrevityData creates. InitializeSymbolPreferences walks the library list from
            // LoadSymbolData and writes filters into that search boss.
            LibraryExtension = libraryExtension;
            LoadBrevityData(symbolFileProvider);
            LoadSymbolData(symbolFileProvider);
            UpdateLanguage();
            InitializeSymbolPreferences();
        }

        // load Brevity data
        public void LoadBrevityData(ISymbolFileProvider symbolFileProvider)
        {
            // Any failure, including the missing-model exception thrown below, is printed and
            // swallowed. Initialize then continues with whatever state had been set when the
            // failure happened, which on a first load can leave _brevityBase or LocalSearchBoss
            // null for the calls that follow.
            try
            {
                // create language base
                BrevityConfig brevityBase = new BrevityConfig(symbolFileProvider.BrevityLanguagePath);
                // A config whose model did not load is turned into an exception here, so a
                // previously loaded _brevityBase is not replaced by an unusable one.
                if (brevityBase.Model == null)
                {
                    throw new Exception("Brevity Model failed to load: " + symbolFileProvider.BrevityLanguagePath);
                }
                _brevityBase = brevityBase;

                // rebuild search provider
                SearchHelper.UnRegisterAvailableSearchProvider(PelteMex.Interfaces.SearchType.Symbol);
                // Unregistering before registering means a repeated load leaves one provider per
                // search type, each bound to this instance.
                SearchHelper.UnRegisterAvailableSearchProvider(PelteMex.Interfaces.SearchType.Vocabulary);
                SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, PelteMex.Interfaces.SearchType.Symbol, "Symbol Manager"));
                SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, PelteMex.Interfaces.SearchType.Vocabulary, "Vocabulary Manager"));

                // create local search boss
                LocalSearchBoss = new SearchBoss(Model, TokenTypeEnum.Symbol, CultureBoss.CurrentLanguage, false);
                // The new search boss starts on the current language, and UpdateLanguage later
                // points it at the search language.
                LocalSearchBoss.SetSearchLanguage(CultureBoss.CurrentLanguage);
            }
            catch (Exception e)
            {
                // Only the exception text is written out and no status is returned, so a caller
                // cannot tell from this method that the load failed.
                Console.WriteLine(e);
            }
        }

        // load data manager content
        public void LoadSymbolData(ISymbolFileProvider symbolFileProvider)
        {
            // The list is replaced rather than appended to, so afterwards it holds only managers
            // for the files the provider returns now.
            _symbolManagerList = new List<SymbolDataManager>();
            // The provider is asked only for files with LibraryExtension, so that value must be
            // set before this runs.
            foreach (SymbolFileInfo symbolFile in symbolFileProvider.GetSymbolFiles(LibraryExtension))
            {
                SymbolDataManager symbolManager = new SymbolDataManager();
                // Read-only files open with read access only. Writable files open read-write so
                // that UpdateUserLibrary can rename their folder in place.
                symbolManager.Open(symbolFile.Open(), symbolFile.IsReadOnly ? FileAccess.Read : FileAccess.ReadWrite);

                // A file that yields no symbol folder is skipped and never enters the list.
                if (symbolManager.SymbolFolder == null)
                {
                    continue;
                }

                // cleanup corrupted user content
                if (!symbolFile.IsReadOnly && symbolManager.SymbolFolder.FamilyName == "User")
                {
                    // A writable file whose folder family is User is closed before the provider
                    // deletes it, and it never joins the list.
                    symbolManager.Close();
                    symbolFileProvider.Delete(symbolFile);
                    continue;
                }

                _symbolManagerList.Add(symbolManager);

                // The read-only test here uses the folder's flag, not the file's. Writable folders
                // get their library name brought in line with the file name.
                if (!symbolManager.SymbolFolder.IsReadOnly)
                {
                    UpdateUserLibrary(symbolManager, symbolFile.Name);
                }
            }
        }

        // return reference to family list
        public List<string> GetFamilyList(bool includeReadOnly)
        {
            // Family names are deduplicated in library order and then reordered in three passes:
            // Custom moves first, System moves last, and any names in _symbolOrderFamilies are
            // then pulled to the front in saved order. Example: libraries A, System, Custom, B
            // with saved order B@@@Zed give B, Custom, A, System, because Zed is not present and
            // is skipped.
            List<string> familyList = new List<string>();

            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (includeReadOnly || !symbolManager.IsReadOnly)
                {
                    if (!familyList.Contains(symbolManager.FamilyName))
                    {
                        familyList.Add(symbolManager.FamilyName);
                    }
                }
            }

            // maintain custom/system in front
            if (familyList.Contains("Custom"))
            {
                familyList.Remove("Custom");
                familyList.Insert(0, "Custom");
            }
            if (familyList.Contains("System"))
            {
                familyList.Remove("System");
                familyList.Add("System");
            }

            // sort families in order built on settings
            List<string> sortedList = new List<string>();
            // With no saved order, the Custom-first, System-last list passes through unchanged.
            if (!string.IsNullOrEmpty(_symbolOrderFamilies))
            {
                // RemoveEmptyEntries tolerates leading, trailing or doubled separators. A name
                // saved twice is taken only once, because the first use removes it from
                // familyList.
                foreach (string family in _symbolOrderFamilies.Split(new[] {"@@@"}, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (familyList.Contains(family))
                    {
                        sortedList.Add(family);
                        familyList.Remove(family);
                    }
                }
            }

            // add leftover families
            foreach (string family in familyList)
            {
                sortedList.Add(family);
            }

            return sortedList;
        }

        // get libraries
        public List<SymbolDataManager> GetLibraryList(bool includeReadOnly)
        {
            // A new list is built on each call, so callers may change it without touching
            // _symbolManagerList. The managers in it are the same shared objects.
            List<SymbolDataManager> recordCollectionList = new List<SymbolDataManager>();
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (includeReadOnly || !symbolManager.IsReadOnly)
                {
                    recordCollectionList.Add(symbolManager);
                }
            }
            return recordCollectionList;
        }

        // get library settings
        public Dictionary<string, bool> GetLibrarySettings()
        {
            // A null setting falls back to the built-in defaults, while an empty string splits
            // into no entries at all. Every library then has no flag, and
            // UpdateSymbolPreferences includes it.
            string[] settings = _symbolLibrarySettings == null ? DefaultLibrarySettings.Split('|') : _symbolLibrarySettings.Split(new[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, bool> settingsList = new Dictionary<string, bool>();
            foreach (string setting in settings)
            {
                // An entry that starts with 0- or 1- loses that two-character prefix, and the
                // digit sets its flag. Any other entry is taken whole and enabled. Example: 0-Foo
                // gives Library:Foo = false, 1-Foo gives true, and Foo gives true.
                bool isOld = Regex.IsMatch(setting, "^[01]-");
                string name = isOld ? setting.Substring(2) : setting;
                bool status = !isOld || setting[0] == '1';
                string libraryName = "Library:" + name;
                // The first occurrence of a name wins, and later duplicates are ignored even when
                // their flag differs.
                if (!settingsList.ContainsKey(libraryName))
                {
                    settingsList.Add(libraryName, status);
                }
            }
            return settingsList;
        }

        // get library by name
        public SymbolDataManager GetLibrary(string libraryName)
        {
            // Returns the first library whose LibraryName equals the argument exactly
            // (case-sensitive), or null when none does.
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (symbolManager.LibraryName == libraryName)
                {
                    return symbolManager;
                }
            }
            return null;
        }

        // initialize symbol preference settings
        private void InitializeSymbolPreferences()
        {
            // Whatever GetString returns here, including null, is the value GetLibrarySettings
            // tests to choose between the saved switches and DefaultLibrarySettings.
            _symbolLibrarySettings = LWDataManager.Settings.GetString("SymbolLibrarySettings");

            // legacy settings: import at this point
            string form = LWDataManager.Settings.GetString("SymbolOrderForm", "Form:Person");
            // Each setter calls UpdateSymbolPreferences, so the filters are rebuilt after every
            // setter and once more at the end. Only that final rebuild sees the mono flag,
            // maturity level and family order read below.
            SetSymbolOrderForm(form);
            string gender = LWDataManager.Settings.GetString("SymbolOrderGender", "Gender:Male");
            SetSymbolOrderGender(gender);
            // The form variable is reused for the skin and age values, and each setter receives
            // the value read just before it.
            form = LWDataManager.Settings.GetString("SymbolOrderSkin", "Skin:Light");
            SetSymbolOrderSkin(form);
            form = LWDataManager.Settings.GetString("SymbolOrderAge", "Age:Child");
            SetSymbolOrderAge(form);

            // Mono stays off when no setting is stored.
            UseMonoFlag = LWDataManager.Settings.GetBoolean("SymbolUseMono", false);
            // HideWords is the default, and in UpdateSymbolPreferences it hides both explicit and
            // mature tags.
            MaturityFilter = LWDataManager.Settings.GetEnum("SymbolMaturityFilter", MaturityFilterEnum.HideWords);
            _symbolOrderFamilies = LWDataManager.Settings.GetString("SymbolOrderFamilies");

            // apply settings
            UpdateSymbolPreferences();
        }

        // update symbol library list
        public void SetSymbolLibraryList(string symbolLibraryList)
        {
            // Replaces the whole switch string and rebuilds the static filter straight away.
            _symbolLibrarySettings = symbolLibraryList;
            UpdateSymbolPreferences();
        }

        // update symbol order families
        public void SetSymbolOrderFamilies(string symbolOrderFamilies)
        {
            // The new order takes effect through the ResetStandardSort call at the end of
            // UpdateSymbolPreferences.
            _symbolOrderFamilies = symbolOrderFamilies;
            UpdateSymbolPreferences();
        }

        // update next order form
        public void SetSymbolOrderForm(string form)
        {
            // Null or empty input resets to Form:Person, and a bare value gets the prefix: Adult
            // becomes Form:Adult, while Form:Adult is kept as is. The prefix test is
            // case-sensitive, so form:Adult becomes Form:form:Adult.
            string newForm = string.IsNullOrEmpty(form) ? "Form:Person" : form;
            _symbolOrderForm = newForm.StartsWith("Form:") ? newForm : "Form:" + newForm;
            UpdateSymbolPreferences();
        }

        // update next order gender
        public void SetSymbolOrderGender(string gender)
        {
            // Normalized the same way as the form, with Gender:Male as the fallback.
            string newGender = string.IsNullOrEmpty(gender) ? "Gender:Male" : gender;
            _symbolOrderGender = newGender.StartsWith("Gender:") ? newGender : "Gender:" + newGender;
            UpdateSymbolPreferences();
        }

        // update next order age
        public void SetSymbolOrderAge(string age)
        {
            // Normalized the same way as the form, with Age:Child as the fallback.
            string newAge = string.IsNullOrEmpty(age) ? "Age:Child" : age;
            _symbolOrderAge = newAge.StartsWith("Age:") ? newAge : "Age:" + newAge;
            UpdateSymbolPreferences();
        }

        // update next order skin
        public void SetSymbolOrderSkin(string skin)
        {
            // Normalized the same way as the form, with Skin:Light as the fallback.
            string newSkin = string.IsNullOrEmpty(skin) ? "Skin:Light" : skin;
            _symbolOrderSkin = newSkin.StartsWith("Skin:") ? newSkin : "Skin:" + newSkin;
            UpdateSymbolPreferences();
        }

        // update tertiary order settings
        public void UpdateSymbolOrderList()
        {
            // Categories are added in the fixed order form, gender, skin, age. Example:
            // Form:Person, Gender:X, Skin:Light, Age:Child yield the three entries Form:Person,
            // Skin:Light, Age:Child.
            List<string> orderList = new List<string>();
            if (_symbolOrderForm != "Form:X") orderList.Add(_symbolOrderForm);
            if (_symbolOrderGender != "Gender:X") orderList.Add(_symbolOrderGender);
            if (_symbolOrderSkin != "Skin:X") orderList.Add(_symbolOrderSkin);
            if (_symbolOrderAge != "Age:X") orderList.Add(_symbolOrderAge);
            // The whole list is replaced, so a category set to X disappears instead of keeping its
            // earlier value.
            LocalSearchBoss.TertiaryOrderList = orderList;
        }

        // update symbol library settings
        public void UpdateSymbolPreferences()
        {
            // Starting from an empty static filter means each rebuild reflects only the current
            // switches and maturity level. This needs both LocalSearchBoss and _symbolManagerList,
            // which Initialize sets up first.
            LocalSearchBoss.StaticMediaFilter.ClearAll();

            List<TagCore> includedLibraryList = new List<TagCore>();
            Dictionary<string, bool> settingsList = GetLibrarySettings();
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                foreach (string compositeName in symbolManager.CompositeNameList)
                {
                    // Every composite name of every library gets a tag, created when the model has
                    // none, and the tag's Style is set to the library's family name. This happens
                    // even for libraries that are switched off.
                    TagCore tagCore = TagBoss.GetTagCore(compositeName);
                    if (tagCore == null)
                    {
                        tagCore = TagBoss.CreateTagCore(compositeName);
                    }
                    tagCore.Style = symbolManager.FamilyName;

                    // A library with no entry in the switches is included, so only an explicit
                    // false excludes one. An empty switch string therefore includes everything.
                    if (!settingsList.ContainsKey(compositeName) || settingsList[compositeName])
                    {
                        includedLibraryList.Add(tagCore);
                    }
                }
            }

            // filter settings
            LocalSearchBoss.StaticMediaFilter.FailAllSymbols = includedLibraryList.Count == 0;
            // When nothing is included, FailAllSymbols is set above and no include tags are added.
            if (includedLibraryList.Count > 0)
            {
                foreach (TagCore tagCore in includedLibraryList)
                {
                    // Tags that have children are added as family tags, and leaf tags are added as
                    // exact tags.
                    if (tagCore.HasChildren)
                    {
                        LocalSearchBoss.StaticMediaFilter.AddFamilyTag(tagCore);
                    }
                    else
                    {
                        LocalSearchBoss.StaticMediaFilter.AddExactTag(tagCore);
                    }
                }
            }

            // maturity filters
            if (MaturityFilter == MaturityFilterEnum.HideExplicit || MaturityFilter == MaturityFilterEnum.HideWords)
            {
                // HideExplicit adds only a negated Warning:Explicit tag, and HideWords adds that
                // plus a negated Warning:Mature tag below. Other levels add neither. A warning tag
                // missing from the model is skipped without error.
                TagCore explicitTag = TagBoss.GetTagCore("Warning:Explicit");
                if (explicitTag != null)
                    LocalSearchBoss.StaticMediaFilter.AddExactTag(explicitTag).IsNegated = true;
            }
            if (MaturityFilter == MaturityFilterEnum.HideWords)
            {
                TagCore matureTag = TagBoss.GetTagCore("Warning:Mature");
                if (matureTag != null)
                    LocalSearchBoss.StaticMediaFilter.AddExactTag(matureTag).IsNegated = true;
            }

            // filter symbols statically
            LocalSearchBoss.FilterTokensStatically();

            // update order settings
            UpdateSymbolOrderList();

            // reset standard sort
            ResetStandardSort();
        }

        // reset standard sort
        public void ResetStandardSort()
        {
            // Read-only libraries are included, so every family takes part in the standard sort.
            List<string> families = GetFamilyList(true);
            LocalSearchBoss.SetStandardSort(families);
        }

        // get tags that match the specified search term
        public List<TagCore> GetMatchingTagCoreList(IsSearchMatchDelegate IsSearchMatch, SearchEntry searchEntry)
        {
            // Scans every tag in the model and lowercases its full name in the search language
            // before handing it to the supplied matcher. Tags with no name in that language are
            // skipped.
            List<TagCore> tagList = new List<TagCore>();
            foreach (KeyValuePair<string, TagCore> kvp in TagBoss.TagDictionary)
            {
                TagCore tag = kvp.Value;

                // match
                string compositeName = tag.GetFullName(CultureBoss.SearchLanguage.ISOName);
                if (!String.IsNullOrEmpty(compositeName))
                {
                    compositeName = compositeName.ToLower();
                    if (IsSearchMatch(compositeName, searchEntry))
                    {
                        tagList.Add(tag);
                    }
                }
            }
            return tagList;
        }

        public void UpdateLanguage()
        {
            // Only en-US is accepted as the current language. Anything else throws, and Initialize
            // does not catch it, so the exception reaches the caller of Initialize.
            if (CultureBoss.CurrentLanguage.ISOName != "en-US")
            {
                throw new Exception("The program currently only supports en-US as primary language.");
            }
            // Opens the active language's symbolate preferences before the search language is
            // checked.
            LoadSymbolatePrefs();
            // verify searchable senses
            Language newSoloSearchLanguage = _brevityBase?.Model.CultureBoss.GetLanguageFromISOLanguageName(CultureBoss.SearchLanguage.ISOName, false);
            // newSoloSearchLanguage is the model's language for the search language's ISO name. If
            // it has senses, the solo search labels are set with no language and the Short style.
            // Otherwise they switch to that language with the Narrative style, but only when it
            // differs from the current solo language.
            if (newSoloSearchLanguage.HasSenses)
            {
                GlobalSymbolBoss.SetSoloSearchLabels(null, false, DictionaryStyleEnum.Short);
            }
            else if (GlobalSymbolBoss.SoloSearchLanguage.ISOName != newSoloSearchLanguage.ISOName)
            {
                GlobalSymbolBoss.SetSoloSearchLabels(newSoloSearchLanguage, false, DictionaryStyleEnum.Narrative);
            }

            // Re-indexing happens after the label change and before the search boss is pointed at
            // the search language.
            CultureBoss.ReIndexInUseLanguages();

            // reset search
            LocalSearchBoss.SetSearchLanguage(CultureBoss.SearchLanguage);
        }

        // update user library name to match path
        public void UpdateUserLibrary(SymbolDataManager symbolManager, string path)
        {
            // The file name without its extension is the wanted library name. An exact,
            // case-sensitive match with the folder name means there is nothing to change.
            string userTagName = Path.GetFileNameWithoutExtension(path);
            if (String.Compare(symbolManager.SymbolFolder.Name, userTagName) == 0)
            {
                return;
            }

            symbolManager.SymbolFolder.LibraryName = userTagName;
            // The composite names are replaced by the single entry Library:User\name, so a renamed
            // library keeps exactly one tag. Example: the file Pets.ext gives Library:User\Pets.
            symbolManager.SymbolFolder.CompositeNameList.Clear();
            string fullName = $"Library:User\\{userTagName}";
            symbolManager.SymbolFolder.CompositeNameList.Add(fullName);
            symbolManager.SymbolFolder.Rename(userTagName);
        }

        // get symbol manager by library name
        public SymbolDataManager GetSymbolManager(string libraryName)
        {
            // Null or empty names return null at once. Otherwise the first library whose name
            // matches ordinally wins.
            if (string.IsNullOrEmpty(libraryName))
            {
                return null;
            }
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (String.CompareOrdinal(symbolManager.LibraryName, libraryName) == 0)
                {
                    return symbolManager;
                }
            }
            return null;
        }

        // return symbol manager from symbol, where symbol found
        public SymbolDataManager GetSymbolManagerFromSymbol(Symbol symbol)
        {
            // The numeric ID is passed as a string, so this lookup goes through the same
            // identifier cleaning as string callers.
            return GetSymbolManagerFromSymbol(symbol.ID.ToString());
        }

        // return symbol manager from identifier, where symbol found
        public SymbolDataManager GetSymbolManagerFromSymbol(string identifier)
        {
            // The identifier is cleaned first, so 42, 42.BW and SYM:42 all look for record 42.
            // Libraries are tried in list order, and the first one holding the record is returned.
            identifier = CleanIdentifier(identifier);
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (symbolManager.GetSymbolRecord(identifier) != null)
                {
                    return symbolManager;
                }
            }
            return null;
        }

        // get record from symbol
        public SymbolDataRecord GetSymbolRecord(Symbol symbol)
        {
            return GetSymbolRecord(symbol.ID.ToString());
        }

        // get record from identifier
        private SymbolDataRecord GetSymbolRecord(string identifier)
        {
            // Uses the same cleaning and first-match order as GetSymbolManagerFromSymbol, but also
            // returns null when the library list was never loaded.
            identifier = CleanIdentifier(identifier);
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            if (_symbolManagerList != null)
            {
                foreach (SymbolDataManager symbolManager in _symbolManagerList)
                {
                    SymbolDataRecord record = symbolManager.GetSymbolRecord(identifier);
                    if (record != null) return record;
                }
            }
            return null;
        }

        // determine whether symbol record has mono image
        public bool HasMonoSymbolRecord(string identifier)
        {
            // When a model delegate is set it answers alone, and its HasSymbolRecord result is
            // returned as is without consulting the libraries.
            if (LanguageModelDelegate != null)
            {
                return LanguageModelDelegate.HasSymbolRecord(identifier);
            }
            // Otherwise the result is true only when a record exists and reports a mono image.
            SymbolDataRecord record = GetSymbolRecord(identifier);
            return record != null && record.HasMonoImage;
        }

        // determine whether symbol record exists
        public bool HasSymbolRecord(string identifier)
        {
            if (LanguageModelDelegate != null)
            {
                return LanguageModelDelegate.HasSymbolRecord(identifier);
            }
            if (GetSymbolRecord(identifier) != null) return true;
            return false;
        }

        // get the specified image from a record
        public IImage GetImage(string identifier, int index)
        {
            // Delegate first, as in the other image methods.
            if (LanguageModelDelegate != null)
            {
                return LanguageModelDelegate.GetImage(identifier, index);
            }
            // The marker is read from the raw identifier, because the record lookup cleans it
            // away.
            bool isMono = IdentifierHasMonoMarker(identifier);
            SymbolDataRecord record = GetSymbolRecord(identifier);
            if (record == null)
            {
                return null;
            }
            // Mono frames start at MonoFrameOffset in the record's streams, so a mono request
            // shifts the index. Example: offset 3 and index 1 load stream 4. A record without mono
            // images uses the color index even when mono was asked for.
            if (isMono && record.HasMonoImage)
            {
                index += record.MonoFrameOffset;
            }
            // An index at or past AltStreamCount returns null instead of loading a stream.
            if (record.AltStreamCount <= index)
            {
                return null;
            }
            return record.LoadImage(index);
        }

        /// <summary>
        /// Frame 0, which is the first mono frame for a .BW identifier whose record has mono
        /// images.
        /// </summary>
        public IImage GetImage(string identifier)
        {
            return GetImage(identifier, 0);
        }

        // get all images from a record
        public IImage[] GetImages(string identifier)
        {
            if (LanguageModelDelegate != null)
            {
                return LanguageModelDelegate.GetImages(identifier);
            }
            bool isMono = IdentifierHasMonoMarker(identifier);
            SymbolDataRecord record = GetSymbolRecord(identifier);
            // Returns null, not an empty array, when no record exists or the record has no
            // streams.
            if (record == null || record.AltStreamCount == 0)
            {
                return null;
            }
            // A record without mono images returns all FrameCount frames from 0. With mono images
            // it returns either the mono block (MonoFrameCount frames from MonoFrameOffset) or the
            // color block (ColorFrameCount frames from 0). Example: with 2 color frames and 2 mono
            // frames at offset 2, 7.BW loads streams 2 and 3, and 7 loads streams 0 and 1.
            int count = record.FrameCount;
            int offset = 0;
            if (record.HasMonoImage)
            {
                if (isMono)
                {
                    count = record.MonoFrameCount;
                    offset = record.MonoFrameOffset;
                }
                else
                {
                    count = record.ColorFrameCount;
                    offset = 0;
                }
            }
            IImage[] imageList = new IImage[count];
            for (int i = 0; i < count; i++) imageList[i] = record.LoadImage(offset + i);
            return imageList;
        }

        // add image streams from a record to a data manager record
        public bool AddImageStreamsToRecord(string identifier, DataManager.DataRecord record)
        {
            // Picks the same frame block as GetImages but copies the stored streams into the
            // target record instead of decoding images. It does not consult LanguageModelDelegate.
            bool isMono = IdentifierHasMonoMarker(identifier);
            if (record == null)
            {
                return false;
            }
            SymbolDataRecord symbolDataRecord = GetSymbolRecord(identifier);
            if (symbolDataRecord == null || symbolDataRecord.AltStreamCount == 0)
            {
                return false;
            }
            int count = symbolDataRecord.FrameCount;
            int offset = 0;
            if (symbolDataRecord.HasMonoImage)
            {
                if (isMono)
                {
                    count = symbolDataRecord.MonoFrameCount;
                    offset = symbolDataRecord.MonoFrameOffset;
                }
                else
                {
                    count = symbolDataRecord.ColorFrameCount;
                    offset = 0;
                }
            }
            for (int i = 0; i < count; i++)
            {
                // Stops and returns false at the first stream the target rejects with a negative
                // result. Streams added before that stay in the target record.
                if (record.AddAltStream(symbolDataRecord.AltStreams[offset + i]) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        // determine whether identifier has mono marker
        public bool IdentifierHasMonoMarker(string identifier)
        {
            // Null or empty input has no marker. Otherwise this is a case-sensitive suffix test.
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }
            return identifier.EndsWith(MonoMarker);
        }

        // return identifier with mono marker, if needed
        public string GetAdjustedIdentifier(Symbol symbol)
        {
            return GetAdjustedSymbolIdentifier(symbol.ID);
        }

        // return identifier with mono marker, if needed
        public string GetAdjustedSymbolIdentifier(int symbolId)
        {
            // The mono flag is read from LWDataManager.LanguageManager, not from this instance.
            // Example: with mono on, 42 becomes 42.BW.
            return LWDataManager.LanguageManager.UseMonoFlag ? symbolId + MonoMarker : symbolId.ToString();
        }

        // close
        public void Close()
        {
            // When the libraries were never loaded, nothing is closed, and that includes the
            // symbolate preferences.
            if (_symbolManagerList == null) return;

            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                symbolManager.Close();
            }

            // save and cleanup symbolate preferences
            SaveLanguageChangesToBinary(Path.Combine(LWDataManager.UserPath, "LanguageChanges.Data"), 15);
            // Preferences are closed after the libraries and after the language-changes save.
            // Flush writes them while keeping them open.
            CloseSymbolatePrefs();
        }

        // flush
        public void Flush()
        {
            // Flushes the preferences of every language opened so far. Libraries are not flushed
            // here.
            FlushAllSymbolatePrefs();
        }

        // load symbolate prefs
        private void LoadSymbolatePrefs()
        {
            // Keyed by ActiveLanguage.ID, so each language's file is opened once and then reused.
            if (_symbolatePrefs.ContainsKey(CultureBoss.ActiveLanguage.ID))
            {
                return;
            }
            SymbolatePrefs symbolatePrefs = new SymbolatePrefs();
            // The entry is stored only after Open returns, so an exception from Open leaves no
            // entry, and the next call tries again.
            string path = CultureBoss.GetSymbolatePath(CultureBoss.ActiveLanguage);
            symbolatePrefs.Open(path);
            _symbolatePrefs.Add(CultureBoss.ActiveLanguage.ID, symbolatePrefs);
        }

        // close symbolate prefs
        private void CloseSymbolatePrefs()
        {
            // Closes every entry but leaves it in the dictionary.
            foreach (SymbolatePrefs symbolatePrefs in _symbolatePrefs.Values)
            {
                symbolatePrefs.Close();
            }
        }

        // flush symbolate prefs
        private void FlushAllSymbolatePrefs()
        {
            foreach (SymbolatePrefs symbolatePrefs in _symbolatePrefs.Values)
            {
                symbolatePrefs.Flush();
            }
        }

        // ISearchable methods

        public TagRefType GetTagRefType()
        {
            // Results from this searchable are symbol tags.
            return TagRefType.SymbolTag;
        }

        public object GetRootDirectory()
        {
            // The tag named MJ serves as the browse root, or null when the model has no such tag.
            return TagBoss.GetTagCore("MJ");
        }

        // get direct matches to search entry
        private void GetSymbolMatches(List<SearchResult> resultList, SearchEntry searchEntry)
        {
            // setup search
            LocalSearchBoss.LiteralSearchType = searchEntry.SearchTypeOverride.GetValueOrDefault(SearchTypeEnum.StartsWith);
            // The search type set just above is StartsWith unless the entry overrides it.
            LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
            LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
            LocalSearchBoss.UseLowercaseSearch = searchEntry.UseLowercaseSearch;
            // Symbolate preferences apply only to this search. The flag is set, the static filter
            // is rebuilt, and the flag is cleared after DoTokenSearch, so later searches on the
            // shared boss run without it.
            LocalSearchBoss.UseSymbolatePreferences = true;
            UpdateSymbolPreferences();

            // do search
            LocalSearchBoss.DoTokenSearch(SearchMethodEnum.Weighted, true, SearchSequenceEnum.Alpha);
            LocalSearchBoss.UseSymbolatePreferences = false;

            // pump results
            foreach (BrevitySearchResult result in LocalSearchBoss.ResultList)
            {
                // Results that convert to null are dropped.
                SearchResult atomResult = ConvertBrevityResultToAtlasResult(result, TokenTypeEnum.Symbol);
                if (atomResult != null)
                {
                    resultList.Add(atomResult);
                }
            }
        }

        // get parteme matches to search entry
        public void GetPartemeMatches(List<SearchResult> resultList, SearchEntry searchEntry)
        {
            // setup search
            LocalSearchBoss.LiteralSearchType = SearchTypeEnum.StartsWith;
            LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
            LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
            // The parteme sort is used only for this search. ResetStandardSort below restores the
            // family sort after the result list has been built.
            LocalSearchBoss.SetStandardPartemeSort();

            // do search
            LocalSearchBoss.DoTokenSearch(SearchMethodEnum.Literal, true, SearchSequenceEnum.Bucket);

            // reset standard sort
            ResetStandardSort();

            // pump results
            foreach (BrevitySearchResult result in LocalSearchBoss.ResultList)
            {
                // Results are converted as lexemes, so each becomes a vocabulary result.
                // AdjustPartemeResults then relabels runs that share a lemma.
                SearchResult atomResult = ConvertBrevityResultToAtlasResult(result, TokenTypeEnum.Lexeme);
                if (atomResult != null)
                {
                    resultList.Add(atomResult);
                }
            }

            // update parteme results
            AdjustPartemeResults(resultList);
        }

        // return search results for specified term
        public void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            // get only symbol matches
            GetSymbolMatches(resultList, searchEntry);

            // note that we are currently not using the passed-in match logic
        }

        // return search results for specified term
        public void GetDirectories(List<SearchResult> resultList, object startDir, bool getReferences, bool recurseReferences, Comparison<SearchResult> CompareResults)
        {
            // A startDir that is not a TagCore becomes null, which GetFolderResults replaces with
            // the category root.
            GetFolderResults(TokenTypeEnum.Symbol, resultList, startDir as TagCore, getReferences, recurseReferences);
        }

        // return folder results from specified tag
        public void GetFolderResults(TokenTypeEnum tokenType, List<SearchResult> resultList, TagCore parentTagCore, bool getReferences, bool recurseReferences)
        {
            // Browses under the given tag, or under CategoryTagClass when none is given.
            LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
            if (parentTagCore == null)
            {
                parentTagCore = TagBoss.CategoryTagClass;
            }
            LocalSearchBoss.DoTokenBrowse(parentTagCore, tokenType, getReferences, true, recurseReferences);

            // pump results
            foreach (BrevitySearchResult result in LocalSearchBoss.ResultList)
            {
                SearchResult atomResult = ConvertBrevityResultToAtlasResult(result, tokenType);
                if (atomResult != null)
                {
                    resultList.Add(atomResult);
                }
            }
            // Only lexeme browsing gets lemma relabelling, so symbol results keep their best
            // strings.
            if (tokenType == TokenTypeEnum.Lexeme)
            {
                AdjustPartemeResults(resultList);
            }
        }

        // update parteme results
        private void AdjustPartemeResults(List<SearchResult> resultList)
        {
            // Finds neighbours with the same LemmaFromParteme and rewrites the whole run from that
            // point as "lemma (POS name)", so identical labels can be told apart by part of
            // speech. Example: two results for lemma run, one a noun and one a verb, become run
            // (noun tag name) and run (verb tag name). Later members of a run are visited again by
            // the outer loop and rewritten with the same text.
            for (int index = 0; index < resultList.Count - 1; index++)
            {
                Lexeme lexeme1 = resultList[index].ResultLexeme;
                if (lexeme1 != null && resultList[index + 1].ResultLexeme != null && String.CompareOrdinal(lexeme1.LemmaFromParteme, resultList[index + 1].ResultLexeme.LemmaFromParteme) == 0)
                {
                    // The inner loop stops at the first result that has no lexeme or has a
                    // different lemma, compared ordinally.
                    for (int i = index; i < resultList.Count; i++)
                    {
                        if (resultList[i].ResultLexeme == null || String.CompareOrdinal(lexeme1.LemmaFromParteme, resultList[i].ResultLexeme.LemmaFromParteme) != 0)
                        {
                            break;
                        }
                        resultList[i].BestString = $"{lexeme1.LemmaFromParteme} ({CultureBoss.MapEnumerationToPOSTagName(resultList[i].ResultParteme.POS)})";
                    }
                }
            }
        }

        // convert brevity result
        private SearchResult ConvertBrevityResultToAtlasResult(BrevitySearchResult brevityResult, TokenTypeEnum tokenType)
        {
            // Tag results become Folder results when the origin is OmicronMatch and Tag results
            // otherwise, with the tag's composite name as ID. Non-tag results follow tokenType.
            // None is resolved from whichever of Symbol or Lexeme is present, checking Symbol
            // first. Any other type, or None with neither present, yields null, which the callers
            // drop.
            SearchResult atlasResult = null;
            if (brevityResult.Tag != null)
            {
                TagCore tagCore = brevityResult.Tag.TagCore;
                if (brevityResult.ResultOrigin == BrevityResultOriginEnum.OmicronMatch)
                {
                    atlasResult = new SearchResult(tagCore, SearchResultType.Folder);
                }
                else
                {
                    atlasResult = new SearchResult(tagCore, SearchResultType.Tag);
                }
                atlasResult.ResultOrigin = PelteMex.LWData.ResultOriginEnum.CurrentTagMatch;
                atlasResult.BestString = brevityResult.BestString;
                atlasResult.ID = tagCore.GetCompositeName();
            }
            else
            {
                if (tokenType == TokenTypeEnum.None)
                {
                    if (brevityResult.Symbol != null)
                    {
                        tokenType = TokenTypeEnum.Symbol;
                    }
                    else if (brevityResult.Lexeme != null)
                    {
                        tokenType = TokenTypeEnum.Lexeme;
                    }
                }
                if (tokenType == TokenTypeEnum.Symbol)
                {
                    // Symbol results are keyed by symbol ID. Lexeme and parteme results are keyed
                    // by lexeme ID and carry the symbol in ForceSymbol.
                    atlasResult = new SearchResult(brevityResult.Symbol, SearchResultType.Symbol);
                    atlasResult.ResultSense = brevityResult.Sense;
                    atlasResult.ResultLexeme = brevityResult.Lexeme;
                    atlasResult.ResultOrigin = PelteMex.LWData.ResultOriginEnum.ContentMatch;
                    atlasResult.BestString = brevityResult.BestString;
                    atlasResult.ID = brevityResult.Symbol.ID.ToString();
                    atlasResult.MatchScore = brevityResult.MatchScore;
                }
                else if (tokenType == TokenTypeEnum.Lexeme || tokenType == TokenTypeEnum.Parteme)
                {
                    atlasResult = new SearchResult(brevityResult.Lexeme, SearchResultType.Vocabulary);
                    atlasResult.ResultSense = brevityResult.Sense;
                    atlasResult.ResultLexeme = brevityResult.Lexeme;
                    atlasResult.ForceSymbol = brevityResult.Symbol;
                    atlasResult.ResultOrigin = PelteMex.LWData.ResultOriginEnum.ContentMatch;
                    atlasResult.BestString = brevityResult.BestString;
                    atlasResult.ID = brevityResult.Lexeme.ID.ToString();
                    atlasResult.MatchScore = brevityResult.MatchScore;

                }
            }
            return atlasResult;
        }

        // set dynamic library filter
        public bool SetDynamicLibraryFilter(string superLibraryName)
        {
            // Returns false only when there is no search boss or the named library is not found.
            // An empty name clears the dynamic filter. A known name adds a family tag for each of
            // its composite names without clearing first, so the callers below clear the filter
            // after their search.
            if (LocalSearchBoss == null) return false;

            if (String.IsNullOrEmpty(superLibraryName))
            {
                LocalSearchBoss.DynamicMediaFilter.ClearAll();
            }
            else
            {
                SymbolDataManager symbolManager = GetLibrary(superLibraryName);
                if (symbolManager == null)
                {
                    return false;
                }
                foreach (string compositeName in symbolManager.CompositeNameList)
                {
                    LocalSearchBoss.DynamicMediaFilter.AddFamilyTag(compositeName);
                }
            }
            return true;
        }

        // get symbol reference that exactly matches the specified label
        public SymbolReference GetExactSymbolRef(string label)
        {
            // Takes the first reference, which is the first search result in bucket order.
            List<SymbolReference> symbolRefList = GetExactSymbolRefList(label);
            if (symbolRefList == null || symbolRefList.Count == 0)
            {
                return null;
            }
            return symbolRefList[0];
        }

        // get symbol references that exactly match the specified label
        public List<SymbolReference> GetExactSymbolRefList(string label)
        {
            if (LocalSearchBoss == null) return null;

            // Runs an exact, lowercase search in the active language on the shared boss. The term,
            // type and language stay set after the call.
            LocalSearchBoss.LiteralSearchTerm = label;
            LocalSearchBoss.LiteralSearchType = SearchTypeEnum.Exact;
            LocalSearchBoss.UseLowercaseSearch = true;
            LocalSearchBoss.SetSearchLanguage(CultureBoss.ActiveLanguage);
            LocalSearchBoss.DoTokenSearch(SearchMethodEnum.Weighted, false, SearchSequenceEnum.Bucket);
            // The dynamic filter is cleared after the search whether or not anything had set it.
            LocalSearchBoss.DynamicMediaFilter.ClearAll();
            // No results give null rather than an empty list, which is why GetExactSymbolRef
            // checks for both.
            if (LocalSearchBoss.ResultList.Count == 0)
            {
                return null;
            }
            List<SymbolReference> symbolRefList = new List<SymbolReference>();
            foreach (BrevitySearchResult bSearchResult in LocalSearchBoss.ResultList)
            {
                symbolRefList.Add(new SymbolReference(bSearchResult.Symbol, bSearchResult.Sense, true));
            }
            return symbolRefList;
        }

        // get symbol rfs that match the specified full label
        public List<SymbolReference> GetSymbolRefListFromExactLabel(string label, bool exactMatch, string superLibraryName)
        {
            // An empty library name searches every included library, while an unknown name returns
            // null before any search runs.
            if (!SetDynamicLibraryFilter(superLibraryName))
            {
                return null;
            }
            LocalSearchBoss.LiteralSearchTerm = label;
            LocalSearchBoss.UseLowercaseSearch = true;
            LocalSearchBoss.SetSearchLanguage(CultureBoss.ActiveLanguage);
            // exactMatch selects an Exact search, and otherwise a Composite search is used.
            if (exactMatch)
            {
                LocalSearchBoss.LiteralSearchType = SearchTypeEnum.Exact;
            }
            else
            {
                LocalSearchBoss.LiteralSearchType = SearchTypeEnum.Composite;
            }
            LocalSearchBoss.DoTokenSearch(SearchMethodEnum.Weighted, false, SearchSequenceEnum.Bucket);
            // The library filter is cleared right after the search so it does not narrow later
            // searches on the shared boss.
            LocalSearchBoss.DynamicMediaFilter.ClearAll();
            if (LocalSearchBoss.ResultList.Count == 0)
            {
                return null;
            }
            List<SymbolReference> symbolRefList = new List<SymbolReference>();
            foreach (BrevitySearchResult bSearchResult in LocalSearchBoss.ResultList)
            {
                symbolRefList.Add(new SymbolReference(bSearchResult.Symbol, bSearchResult.Sense, true));
            }
            return symbolRefList;
        }

        // get symbol list that matches the specified tag name
        public List<Symbol> GetSymbolListFromTag(string tagName, string superLibraryName)
        {
            if (!SetDynamicLibraryFilter(superLibraryName))
            {
                return null;
            }
            // internal look up for tag core
            TagCore bTagCore = null;
            // A name containing a colon is taken as a full tag name. A bare name is looked up
            // first under the generic tag class and then under the category tag class.
            if (tagName.Contains(":"))
            {
                bTagCore = TagBoss.GetTagCore(tagName);
            }
            else
            {
                bTagCore = ((TagCore)TagBoss.GenericTagClass).GetDescendant(tagName);
                if (bTagCore == null)
                {
                    bTagCore = ((TagCore)TagBoss.CategoryTagClass).GetDescendant(tagName);
                }
            }
            if (bTagCore == null)
            {
                // The filter is also cleared on this path, so it does not outlive a failed tag
                // lookup.
                LocalSearchBoss.DynamicMediaFilter.ClearAll();
                return null;
            }

            // get all the child references at this level
            LocalSearchBoss.DoTokenBrowse(bTagCore, TokenTypeEnum.Symbol, true, false, true);
            LocalSearchBoss.DynamicMediaFilter.ClearAll();
            if (LocalSearchBoss.ResultList.Count == 0)
            {
                return null;
            }

            // Only the symbols are kept, and the senses in the results are not returned.
            List<Symbol> symbolList = new List<Symbol>();
            foreach (BrevitySearchResult bSearchResult in LocalSearchBoss.ResultList)
            {
                symbolList.Add(bSearchResult.Symbol);
            }
            return symbolList;
        }

        // get parteme list that matches the specified tag name
        public List<Parteme> GetPartemeListFromTag(string tagName)
        {
            // Unlike GetSymbolListFromTag, a failure here returns an empty list rather than null,
            // and the tag class lookups are null-conditional.
            List<Parteme> partemeList = new List<Parteme>();

            // internal look up for tag core
            TagCore tagCore = null;
            if (tagName.Contains(":"))
            {
                tagCore = TagBoss.GetTagCore(tagName);
            }
            else
            {
                tagCore = ((TagCore)TagBoss.GenericTagClass)?.GetDescendant(tagName);
                if (tagCore == null)
                {
                    tagCore = ((TagCore)TagBoss.CategoryTagClass)?.GetDescendant(tagName);
                }
            }
            if (tagCore == null || LocalSearchBoss == null)
            {
                return partemeList;
            }

            // hijack search to accomplish
            LocalSearchBoss.SetStandardSenseSort();
            // Browses lexemes under the tag using the sense sort and then restores the family
            // sort. The result list read below was built with the sense sort.
            LocalSearchBoss.DoTokenBrowse(tagCore, TokenTypeEnum.Lexeme, true, false, true);
            ResetStandardSort();

            foreach (BrevitySearchResult bSearchResult in LocalSearchBoss.ResultList)
            {
                // Only lexemes that are Parteme instances are kept.
                if (bSearchResult.Lexeme != null && bSearchResult.Lexeme is Parteme)
                {
                    partemeList.Add(bSearchResult.Lexeme as Parteme);
                }
            }

            return partemeList;
        }

        public static string CleanIdentifier(string identifier)
        {
            // Null or empty input comes back unchanged.
            if (String.IsNullOrEmpty(identifier))
            {
                return identifier;
            }

            // possible persist caveat
            //legacy problem: we don't have a shared format in place (such as "SYM:" prefix)
            //this tends to confuse directly set ids, so we're breaking them out here

            // remove possible vox name prefix
            int voxPrefix = identifier.IndexOf("::");
            // A :: after at least one character makes the method return everything after it at
            // once, skipping the mono and SYM: handling. Example: abc::SYM:5 gives SYM:5. A :: at
            // position 0 is not treated as a prefix.
            if (voxPrefix > 0)
            {
                return identifier.Substring(voxPrefix + 2);
            }

            // clean up mono markers
            if (identifier.EndsWith(MonoMarker))
            {
                // The marker is removed before the SYM: check, so SYM:42.BW gives 42.
                identifier = identifier.Substring(0, identifier.Length - MonoMarker.Length);
            }

            // handle "SYM:" weirdness
            return identifier.StartsWith("SYM:") ? identifier.Substring(4) : identifier;
        }

        //get symbol using simple id string
        public Symbol GetSymbol(string identifier)
        {
            identifier = CleanIdentifier(identifier);
            // Only all-digit cleaned identifiers are converted, and anything else, including null,
            // returns null. A digit string too large for an int makes Convert.ToInt32 throw.
            if (IsPositiveInteger(identifier))
            {
                int symbolId = Convert.ToInt32(identifier);
                return GlobalSymbolBoss?.GetSymbol(symbolId);
            }
            return null;
        }

        //determines whether string is positive integer
        public bool IsPositiveInteger(string entry)
        {
            // Each character is checked on its own, so zero and strings with leading zeros pass.
            // Example: 007 counts as positive.
            if (String.IsNullOrEmpty(entry))
            {
                return false;
            }
            for (int i = 0; i < entry.Length; i++)
            {
                if (!Char.IsNumber(entry[i]))
                {
                    return false;
                }
            }
            return true;
        }
        
        // get sense using simple id string
        public Sense GetSense(string identifier)
        {
            // There is no format check here. Non-numeric text makes Convert.ToInt32 throw, and a
            // null string converts to 0.
            int senseId = Convert.ToInt32(identifier);
            return GlobalSenseBoss.GetSense(senseId);
        }

        // get lexeme using simple id string
        public Lexeme GetLexeme(string identifier)
        {
            int lexemeId = Convert.ToInt32(identifier);
            // Looks in the current language's lemma boss, not in the search or Line1 language.
            return CurrentLemmaBoss.GetLexeme(lexemeId);
        }

        // get symbol ref using simple id string
        public SymbolReference GetSymbolRef(string identifier)
        {
            return new SymbolReference(identifier);
        }

        // get the library name associated with the symbol
        public string GetLibraryName(Symbol symbol)
        {
            if (symbol == null)
            {
                return "";
            }
            // The owning library's display name comes first. A symbol with no record falls back to
            // its Library tag, named relative to its tag class, and otherwise the result is an
            // empty string.
            SymbolDataRecord symbolRecord = GetSymbolRecord(symbol);
            if (symbolRecord != null)
            {
                return (symbolRecord.DataManager as SymbolDataManager).DisplayName;
            }
            Tag tagX96 = symbol.GetTagFromTagClass("Library");
            if (tagX96 != null)
            {
                return tagX96.TagCore.GetCompositeName(tagX96.TagCore.TagClass as TagCore);
            }
            return "";
        }

        // determine if search language has senses
        public bool HasSearchSenses()
        {
            return CultureBoss.SearchLanguage.HasSenses;
        }

        // determine if Line1 language has senses
        public bool HasLine1Senses()
        {
            // A missing Line language reports false. The search language checks above use
            // CultureBoss.SearchLanguage directly, with no null test.
            return CultureBoss.Line1Language != null && CultureBoss.Line1Language.HasSenses;
        }

        // determine if Line2 language has senses
        public bool HasLine2Senses()
        {
            return CultureBoss.Line2Language != null && CultureBoss.Line2Language.HasSenses;
        }

        // determine if search language has inflector
        public bool HasSearchInflector()
        {
            return CultureBoss.SearchLanguage.HasInflector;
        }

        // integrate custom symbol data
        public void IntegrateCustomSymbolData()
        {
            // For each writable library, loads its custom language record, looked up as Language
            // and then as CustomLanguage, and then runs corruption recovery whether or not a
            // record was found.
            foreach (SymbolDataManager symbolManager in _symbolManagerList)
            {
                if (!symbolManager.SymbolFolder.IsReadOnly)
                {
                    CustomLanguageDataRecord customLanguageRecord = (CustomLanguageDataRecord)symbolManager.SymbolFolder.GetRecord("Language");
                    if (customLanguageRecord == null)
                    {
                        customLanguageRecord = (CustomLanguageDataRecord)symbolManager.SymbolFolder.GetRecord("CustomLanguage");
                    }
                    if (customLanguageRecord != null)
                    {
                        customLanguageRecord.LoadData();
                    }
                    symbolManager.TryRecoverFromCorruption();
                }
            }
        }

        // save language changes to binary
        public void SaveLanguageChangesToBinary(string path, int version)
        {
        }

        // load language changes from binary
        public void LoadLanguageChangesFromBinary(string path, ILanguageFileProvider provider)
        {
        }
    }
}
