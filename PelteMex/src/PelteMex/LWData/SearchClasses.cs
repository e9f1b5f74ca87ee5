/*
 * Models search and browse requests and runs them across registered search providers. SearchEntry
 * describes one step, which can be the top level, a provider, a folder, a tag, or a text term that
 * may become a wildcard regex. SearchHelper filters a static registry of SearchProviders by a flag
 * mask into its own list, and DoSearch dispatches on the entry type. Results are merged through
 * AddResult, sorted unless the language manager answered, and capped at 1000. Shared static
 * helpers supply the matching, scoring and ordering that providers use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataManager;
using Brevity;
using System.Text.RegularExpressions;

namespace PelteMex.LWData
{
    /// <summary>
    /// One search or browse request. Type decides which fields mean anything: Record is returned
    /// only for Tag and Folder entries, and SearchProvider only for Browser entries.
    /// </summary>
    public class SearchEntry
    {
        private SearchEntryType _type;
        /// <summary>
        /// The unchecked cast lets the constant -1 be converted to the enum even where a checked
        /// constant conversion would be rejected at compile time.
        /// </summary>
        private PartOfSpeech _pos = unchecked((PartOfSpeech)(-1));
        private Regex _searchRegex;
        private string _literalSearchTerm;
        private string _searchTerm;
        private object _record;
        private SearchProvider _searchInfo;
        private object _customObject;
        private bool _suppressFolders;
        private bool _suppressTags;
        private bool _recurseFiles;
        private bool _useLowercaseSearch = true;
        private Brevity.SearchTypeEnum? _searchTypeOverride = null;

        public bool SuppressTags { get { return _suppressTags; } }
        public bool SuppressFolders { get { return _suppressFolders; } }
        public bool RecurseReferences { get { return _recurseFiles; } }

        public bool UseLowercaseSearch
        {
            get { return _useLowercaseSearch; }
            set { _useLowercaseSearch = value; }
        }

        public Brevity.SearchTypeEnum? SearchTypeOverride { get { return _searchTypeOverride; } }

        /// <summary>
        /// bFolder chooses between a Folder and a Tag entry. In both cases the record comes back
        /// through Record, and DoSearch passes recurseReferences on to its directory listing.
        /// </summary>
        public SearchEntry(object record, bool bFolder, bool recurseReferences)
        {
            if (bFolder)
            {
                _type = SearchEntryType.Folder;
            }
            else
            {
                _type = SearchEntryType.Tag;
            }

            _record = record;
            _recurseFiles = recurseReferences;
        }

        /// <summary>
        /// Browser entry: DoSearch narrows the helper's provider list to this provider's search
        /// type.
        /// </summary>
        public SearchEntry(SearchProvider searchInfo)
        {
            _type = SearchEntryType.Browser;
            _searchInfo = searchInfo;
        }

        public SearchEntry(DataFolder folder)
        {
            _type = SearchEntryType.Folder;
            _record = folder;
        }

        /// <summary>
        /// Produces a Custom entry whose payload is exposed only through CustomObject; DoSearch has
        /// no case for Custom and returns null for it.
        /// </summary>
        public SearchEntry(object customObj, bool isRecord)
        {
            _type = SearchEntryType.Custom;
            _customObject = customObj;
        }

        public SearchEntry(SearchEntryType type)
        {
            _type = type;
        }
        /// <summary>
        /// Delegates to the three-argument constructor with neither folders nor tags suppressed,
        /// then stores the override.
        /// </summary>
        public SearchEntry(String searchTerm, SearchTypeEnum? searchTypeOverride = null) : this(searchTerm, false, false)
        {
            _searchTypeOverride = searchTypeOverride;
        }

        /// <summary>
        /// Lowercases the term for case-insensitive matching and keeps the original in
        /// LiteralSearchTerm, which ScoreText uses for its exact-case bonus. A null searchTerm
        /// throws on ToLower.
        /// </summary>
        public SearchEntry(String searchTerm, Boolean suppressFolders, Boolean suppressTags)
        {
            _type = SearchEntryType.Search;
            _suppressFolders = suppressFolders;
            _suppressTags = suppressTags;
            _searchTerm = searchTerm.ToLower();
            _literalSearchTerm = searchTerm;

            // Only '*' switches to regex mode. Regex.Escape turns '*' and '?' into escaped forms,
            // which are then rewritten to '.*' and '.', and the pattern is anchored. So 'ca*t?'
            // becomes ^ca.*t.$ and must match the whole lowercased text. A '?' with no '*' stays a
            // literal character in a substring search.
            if (_searchTerm.Contains("*"))
            {
                _searchRegex = new Regex("^" + Regex.Escape(_searchTerm).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            }
        }

        public SearchEntry(string searchTerm, bool suppressFolders, bool suppressTags, Brevity.SearchTypeEnum? searchTypeOverride = null) : this(searchTerm, suppressFolders, suppressTags)
        {
            _searchTypeOverride = searchTypeOverride;
        }

        public SearchEntryType Type 
        {
            get { return _type; }
        }

        /// <summary>
        /// Returns null for every type but Browser, so callers can't read a stale provider from
        /// another kind of entry.
        /// </summary>
        public SearchProvider SearchProvider
        {
            get
            {
                if (_type != SearchEntryType.Browser)
                {
                    return null;
                }
                return _searchInfo;
            }
        }

        /// <summary>
        /// Folder entries built from a DataFolder also land here, since that constructor stores the
        /// folder in _record.
        /// </summary>
        public object Record
        {
            get 
            {
                if (_type != SearchEntryType.Tag && _type != SearchEntryType.Folder)
                {
                    return null;
                }
                return _record;
            }
        }

        public PartOfSpeech PartOfSpeech
        {
            get
            {
                return _pos;
            }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            set { _searchTerm = value; }
        }

        public string LiteralSearchTerm
        {
            get { return _literalSearchTerm; }
        }

        public Regex SearchRegex
        {
            get { return _searchRegex; }
        }
        
        /// <summary>
        /// True exactly when the term contained '*', because only then does the constructor build
        /// the regex.
        /// </summary>
        public bool IsRegex
        {
            get
            {
                if (_searchRegex != null)
                {
                    return true;
                }
                return false;
            }
        }

        public object CustomObject
        {
            get { return _customObject; }
        }
    }

    /// <summary>
    /// Binds an ISearchable manager to the search-type flag it serves. SearchHelper uses that flag
    /// as its registry key. ShowInBrowser decides whether GetBrowsers lists the provider.
    /// </summary>
    public class SearchProvider
    {
        private ISearchable _manager;
        private PelteMex.Interfaces.SearchType _type;
        private string _name;
        private bool _showInBrowser;

        public ISearchable Manager
        {
            get { return _manager; }
        }

        public string Name
        {
            get { return _name; }
        }

        public PelteMex.Interfaces.SearchType SearchType
        {
            get { return _type; }
        }

        public bool ShowInBrowser
        {
            get { return _showInBrowser; }
        }

        private SearchProvider() { }
        /// <summary>
        /// Providers built with this overload are shown in the browser list.
        /// </summary>
        public SearchProvider(ISearchable mngr, PelteMex.Interfaces.SearchType type, string name)
            : this(mngr, type, name, true)
        {
        }
        public SearchProvider(ISearchable mngr, PelteMex.Interfaces.SearchType type, string name, bool showInBrowser)
        {
            _manager = mngr;
            _name = name;
            _type = type;
            _showInBrowser = showInBrowser;
        }
    }
    /// <summary>
    /// Each instance holds its own provider list taken from the shared static registry. Calls that
    /// rebuild the list (TopLevel and Browser entries) change which providers later calls on the
    /// same instance see.
    /// </summary>
    public class SearchHelper
    {
        #region Variables
        /// <summary>
        /// Above this list size, AddResult copies the new result into the existing object instead
        /// of finding its slot with IndexOf, which avoids a linear scan on large lists.
        /// </summary>
        public const int ReplaceGutsThreshold = 100;

        /// <summary>
        /// Lists are truncated to this many entries after any sorting, so the best-ranked entries
        /// are the ones kept.
        /// </summary>
        private const int MaxResultCount = 1000;
        /// <summary>
        /// Fixed at construction. TopLevel entries rebuild the list from it, and GetSearchMatches
        /// uses it to decide how the language manager is searched.
        /// </summary>
        private PelteMex.Interfaces.SearchType _searchType;
        /// <summary>
        /// The mask that InitSearchList last used, which may differ from _searchType after a
        /// Browser entry.
        /// </summary>
        private PelteMex.Interfaces.SearchType _localSearchType;
        private List<SearchProvider>  _searchProviderList;
        /// <summary>
        /// Shared by all helpers, with one provider per search-type key; registering the same key
        /// again replaces the earlier provider.
        /// </summary>
        private static Dictionary<PelteMex.Interfaces.SearchType, SearchProvider> _registeredSearchProviders = new Dictionary<PelteMex.Interfaces.SearchType, SearchProvider>();

        #endregion

        #region Factory Registration

        /// <summary>
        /// Null is ignored. Existing helpers pick up a change only when their InitSearchList runs
        /// again, because each helper copies providers into its own list.
        /// </summary>
        public static void RegisterAvailableSearchProvider(SearchProvider searchInfo)
        {
            if (searchInfo == null)
            {
                return;
            }

            if (_registeredSearchProviders.ContainsKey(searchInfo.SearchType))
            {
                _registeredSearchProviders[searchInfo.SearchType] = searchInfo;
                return;
            }

            _registeredSearchProviders.Add(searchInfo.SearchType, searchInfo);
        }

        /// <summary>
        /// Removing a type that was never registered does nothing.
        /// </summary>
        public static void UnRegisterAvailableSearchProvider(PelteMex.Interfaces.SearchType type)
        {
            if (_registeredSearchProviders.ContainsKey(type))
            {
                _registeredSearchProviders.Remove(type);
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Maps eleven result kinds one to one onto tag reference kinds; any other kind, such as
        /// Browser or Tag, becomes BadTag. SearchTypeFromTagType below inverts the same eleven
        /// pairs and returns Unknown otherwise.
        /// </summary>
        public static TagRefType TagTypeFromSearchType(SearchResultType searchType)
        {
            switch (searchType)
            {
                case SearchResultType.Symbol:
                    return TagRefType.SymbolTag;

                case SearchResultType.Page:
                    return TagRefType.PageTag;

                case SearchResultType.Vocabulary:
                    return TagRefType.VocabularyTag;

                case SearchResultType.MyPhrase:
                    return TagRefType.MyPhrasesTag;

                case SearchResultType.Audio:
                    return TagRefType.AudioTag;

                case SearchResultType.Video:
                    return TagRefType.VideoTag;

                case SearchResultType.Text:
                    return TagRefType.TextTag;

                case SearchResultType.Ebook:
                    return TagRefType.EbookTag;

                case SearchResultType.Action:
                    return TagRefType.ActionTag;
                case SearchResultType.Macro:
                    return TagRefType.MacroTag;

                case SearchResultType.Project:
                    return TagRefType.ProjectTag;

                default:
                    return TagRefType.BadTag;
            }
        }

        public static SearchResultType SearchTypeFromTagType(TagRefType tagRefType)
        {
            switch (tagRefType)
            {
                case TagRefType.SymbolTag:
                    return SearchResultType.Symbol;

                case TagRefType.PageTag:
                    return SearchResultType.Page;

                case TagRefType.VocabularyTag:
                    return SearchResultType.Vocabulary;

                case TagRefType.MyPhrasesTag:
                    return SearchResultType.MyPhrase;

                case TagRefType.AudioTag:
                    return SearchResultType.Audio;

                case TagRefType.VideoTag:
                    return SearchResultType.Video;

                 case TagRefType.TextTag:
                    return SearchResultType.Text;

                case TagRefType.EbookTag:
                    return SearchResultType.Ebook;

               case TagRefType.ActionTag:
                    return SearchResultType.Action;

                case TagRefType.MacroTag:
                    return SearchResultType.Macro;
                
                case TagRefType.ProjectTag:
                    return SearchResultType.Project;
                
                default:
                    return SearchResultType.Unknown;
            }
        }

        
        /// <summary>
        /// Only symbol results are treated as symbol references; every other result type counts as
        /// a browser reference.
        /// </summary>
        public static TagReferenceType ReferenceTypeFromSearchType(SearchResultType searchType)
        {
            switch (searchType)
            {
                case SearchResultType.Symbol:
                    return TagReferenceType.Symbol;

                default:
                    return TagReferenceType.Browser;
            }
        }

        /// <summary>
        /// Merges a result whose duplicate the caller has already found. When the comparison ranks
        /// existingResult after newResult (a positive value), the new one wins. In a list longer
        /// than ReplaceGutsThreshold its contents are copied into the existing object, which keeps
        /// both the slot and the object identity; in a shorter list the slot is replaced. The
        /// method returns whichever object now stands for the entry.
        /// </summary>
        public static SearchResult AddResult(List<SearchResult> resultList, SearchResult newResult, SearchResult existingResult, Comparison<SearchResult> CompareResults)
        {
            if (existingResult != null)
            {
                if (CompareResults(existingResult, newResult) > 0)
                {
                    if (resultList.Count > ReplaceGutsThreshold)
                    {
                        existingResult.CopyFrom(newResult);
                        return existingResult;
                    }
                    else
                    {
                        int index = resultList.IndexOf(existingResult);
                        resultList[index] = newResult;
                        return newResult;
                    }
                }
                return existingResult;
            }
            resultList.Add(newResult);
            return newResult;
        }

        /// <summary>
        /// The duplicate check is linear and compares ResultObject by reference. The first match is
        /// kept unless the comparison ranks it after newResult, and the surviving entry is
        /// returned. With checkForDuplicates false, the result is simply appended, even if an equal
        /// one is already present.
        /// </summary>
        public static SearchResult AddResult(List<SearchResult> resultList, SearchResult newResult, bool checkForDuplicates, Comparison<SearchResult> CompareResults)
        {
            if (checkForDuplicates)
            {
                for (int index = 0; index < resultList.Count; ++index)
                {
                    SearchResult result = resultList[index];
                    if (result.ResultObject == newResult.ResultObject)
                    {
                        if (CompareResults(result, newResult) > 0)
                        {
                            resultList[index] = newResult;
                        }
                        return resultList[index];
                    }
                }
            }

            resultList.Add(newResult);
            return newResult;
        }

        #endregion

        #region Constructor

        public PelteMex.Interfaces.SearchType LocalSearchType 
        { 
            get 
            { 
                return _localSearchType; 
            } 
        }

        /// <summary>
        /// Builds the provider list right away from the providers registered at this moment; later
        /// registrations are seen only after InitSearchList runs again.
        /// </summary>
        public SearchHelper(PelteMex.Interfaces.SearchType searchType)
        {
            _searchProviderList = new List<SearchProvider>();
            _searchType = searchType;
            InitSearchList(_searchType);
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// Returns null for a null entry, for a Tag entry whose record is neither a TagCore nor a
        /// TagRecord, and for entry types without a case here. Otherwise it returns a list, which
        /// may be empty.
        /// </summary>
        public List<SearchResult> DoSearch(SearchEntry entry, IsSearchMatchDelegate searchMatch, ScoreTextDelegate scoreText, Comparison<SearchResult> compareResults)
        {
            if (entry == null)
            {
                return null;
            }

            List<SearchResult> result = null;
            switch (entry.Type)
            {
                // The top level rebuilds the list with the helper's own mask. With the All mask it
                // shows one entry per provider. With any other mask it lists root directories and
                // falls back to tags when there are none.
                case SearchEntryType.TopLevel:
                    InitSearchList(_searchType);
                    if (_searchType == PelteMex.Interfaces.SearchType.All)
                    {
                        result = GetBrowsers(compareResults);
                    }
                    else
                    {
                        result = GetDirectories(null, true, entry.RecurseReferences, compareResults);
                        if (result == null || result.Count == 0)
                        {
                            result = GetTags(compareResults);
                        }
                    }
                    break;

                // Narrows the list to providers whose key shares a flag bit with the chosen
                // provider's type. This change persists for later calls until a TopLevel entry
                // restores the full mask.
                case SearchEntryType.Browser:
                    InitSearchList(entry.SearchProvider.SearchType);
                    result = GetDirectories(null, true, entry.RecurseReferences, compareResults);
                    if (result == null || result.Count == 0)
                    {
                        result = GetTags(compareResults);
                    }
                    break;

                // Lists the contents of the entry's record. GetDirectories returns an empty list
                // unless exactly one provider is active.
                case SearchEntryType.Folder:
                    result = GetDirectories(entry.Record, true, entry.RecurseReferences, compareResults);
                    break;

                // A TagCore is passed straight through. A TagRecord is looked up by its Id through
                // the string-label overload instead.
                case SearchEntryType.Tag:
                    if (entry.Record is TagCore)
                    {
                        result = GetObjectsWithTag((TagCore)entry.Record, entry.PartOfSpeech);
                    }
                    else
                    {
                        TagRecord tagRecord = entry.Record as TagRecord;
                        if (tagRecord != null)
                        {
                            result = GetObjectsWithTag(tagRecord.Id, entry.PartOfSpeech);
                        }
                    }
                    break;

                case SearchEntryType.Search:
                    if (_searchProviderList.Count > 1)
                    {
                        result = GetSearchMatches(entry, searchMatch, scoreText, compareResults);
                    }
                    else
                    {
                        result = GetSearchMatches(entry, searchMatch, scoreText, compareResults);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// With several providers or none there is no single root, so an empty SearchResult list is
        /// returned. Callers must therefore handle two shapes, because the return type is object.
        /// </summary>
        public object GetRootDirectory()
        {
            List<SearchResult> roots = new List<SearchResult>();
            if (_searchProviderList.Count > 1)
            {
                return roots;
            }

            SearchProvider info = _searchProviderList.FirstOrDefault();
            if (info == null)
            {
                return roots;
            }

            return info.Manager.GetRootDirectory();
        }

        /// <summary>
        /// One Browser result per provider that has ShowInBrowser set, labeled with the provider's
        /// name and sorted by the given comparison.
        /// </summary>
        public List<SearchResult> GetBrowsers(Comparison<SearchResult> CompareResults)
        {
            List<SearchResult> results = new List<SearchResult>();

            foreach (SearchProvider info in _searchProviderList)
            {
                if(info.ShowInBrowser)
                { 
                   SearchResult browserResult = new SearchResult(info, SearchResultType.Browser);
                   browserResult.BestString = info.Name;
                   AddResult(results, browserResult, false, CompareResults);
                }
            }
            results.Sort(CompareResults);
            return results;
        }

        /// <summary>
        /// Every active provider appends into one shared list, so results from different providers
        /// are ranked together before the cap is applied.
        /// </summary>
        public List<SearchResult> GetSearchMatches(SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            List<SearchResult> resultList = new List<SearchResult>();

            if (_searchProviderList.Count == 0)
            {
                return resultList;
            }

            foreach (SearchProvider info in _searchProviderList)
            {
                GetSearchMatches(info.Manager, resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
            }

            // When the first provider is the language manager, its own result order is kept; any
            // other provider's merged list is sorted so that truncation drops the lowest-ranked
            // results.
            if (_searchProviderList[0].Manager != LWDataManager.LanguageManager)
            {
                resultList.Sort(CompareResults);
            }

            if (resultList.Count > MaxResultCount)
            {
                resultList.RemoveRange(MaxResultCount, resultList.Count - MaxResultCount);
            }
            return resultList;
        }

        public List<SearchResult> GetTags(Comparison<SearchResult> CompareResults)
        {
            List<SearchResult> resultList = new List<SearchResult>();

            foreach (SearchProvider info in _searchProviderList)
            {
                GetTags(info.Manager, resultList,  CompareResults);
            }

            resultList.Sort(CompareResults);
            return resultList;
        }

        public List<SearchResult> GetObjectsWithTag(TagCore TagCore, PartOfSpeech pos)
        {
            TagCore[] tagCores = new TagCore[1];
            tagCores[0] = TagCore;

            return GetObjectsWithTags(tagCores, false, pos);
        }

        /// <summary>
        /// Only tagCores[0] is queried, so the array must contain at least one element.
        /// </summary>
        public List<SearchResult> GetObjectsWithTags(TagCore[] tagCores, bool matchAll, PartOfSpeech pos)
        {
            List<SearchResult> resultList = new List<SearchResult>();
            SearchProvider info = _searchProviderList.FirstOrDefault();
            if (info == null)
            {
                return resultList;
            }

            // Symbol and vocabulary providers are answered by the language manager's folder
            // listing for the tag, using symbol or lexical tokens respectively. Other providers
            // list the tag as a directory with references and without recursion.
            if (info.SearchType == PelteMex.Interfaces.SearchType.Symbol)
            {
                LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Symbol, resultList, tagCores[0], true, false);
            }
            else if (info.SearchType == PelteMex.Interfaces.SearchType.Vocabulary)
            {
                LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Lexical, resultList, tagCores[0], true, false);
            }
            else
            {
                info.Manager.GetDirectories(resultList, tagCores[0], true, false, CompareResults);
            }
            if (resultList.Count > MaxResultCount)
            {
                resultList.RemoveRange(MaxResultCount, resultList.Count - MaxResultCount);
            }
            return resultList;
        }

        public List<SearchResult> GetObjectsWithTag(string tagLabel, PartOfSpeech pos)
        {
            string[] labels = new string[1];
            labels[0] = tagLabel;

            return GetObjectsWithTags(labels, false, pos);
        }

        public List<SearchResult> GetObjectsWithTags(string[] tagLabels, bool matchAll, PartOfSpeech pos)
        {
            List<SearchResult> resultList = new List<SearchResult>();
            foreach (SearchProvider info in _searchProviderList)
            {
                GetObjectsWithTags(info.Manager, resultList, tagLabels, matchAll, pos);
            }

            // The Count check guards the [0] access for a helper whose mask matched no registered
            // provider.
            if (_searchProviderList.Count > 0 && _searchProviderList[0].Manager != LWDataManager.LanguageManager)
            {
                resultList.Sort(CompareResults);
            }
            if (resultList.Count > MaxResultCount)
            {
                resultList.RemoveRange(MaxResultCount, resultList.Count - MaxResultCount);
            }
            return resultList;
        }


        /// <summary>
        /// Directory listing is defined only for a single active provider; with zero or several, an
        /// empty list comes back. DoSearch passes null here for TopLevel and Browser entries. For
        /// symbol and vocabulary providers a non-TagCore record becomes null through the as cast.
        /// </summary>
        public List<SearchResult> GetDirectories(object directoryRecord, bool getReferences, bool recurseReferences, Comparison<SearchResult> CompareResults)
        {
            List<SearchResult> results = new List<SearchResult>();

            if (_searchProviderList.Count != 1)
            {
                return results;
            }

            SearchProvider info = _searchProviderList[0];
            if (info == null)
            {
                return results;
            }

            if (info.SearchType == PelteMex.Interfaces.SearchType.Symbol)
            {
                LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Symbol, results, directoryRecord as TagCore, getReferences, recurseReferences);
            }
            else if (info.SearchType == PelteMex.Interfaces.SearchType.Vocabulary)
            {
                LWDataManager.LanguageManager.GetFolderResults(TokenTypeEnum.Lexical, results, directoryRecord as TagCore, getReferences, recurseReferences);
            }
            else
            {
                info.Manager.GetDirectories(results, directoryRecord, getReferences, recurseReferences, CompareResults);
            }
            
            if (info.Manager != LWDataManager.LanguageManager)
            {
                results.Sort(CompareResults);
            }
            if (results.Count > MaxResultCount)
            {
                results.RemoveRange(MaxResultCount, results.Count - MaxResultCount);
            }
            return results;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Rebuilds the list by bitwise flag test, so one mask can select several providers. If
        /// type is the bitwise OR of two registered keys, both providers are added, and a key is
        /// added whenever it shares any bit with the mask.
        /// </summary>
        private void InitSearchList(PelteMex.Interfaces.SearchType type)
        {
            _localSearchType = type;

            _searchProviderList.Clear();
            foreach (KeyValuePair<PelteMex.Interfaces.SearchType, SearchProvider> entry in _registeredSearchProviders)
            {
                if ((type & entry.Key) != 0)
                {
                    _searchProviderList.Add(entry.Value);
                }
            }        
        }

        /// <summary>
        /// How the language manager is searched depends on the helper's construction-time type, not
        /// on the current mask. A Symbol type uses its general matcher, a Vocabulary type uses
        /// GetPartemeMatches, and any other type throws. Other providers add their own matches and
        /// then, unless tags are suppressed, speculative tag results.
        /// </summary>
        private void GetSearchMatches(ISearchable search, List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
        {
            if (search == LWDataManager.LanguageManager)
            {
                if (_searchType == PelteMex.Interfaces.SearchType.Symbol)
                {
                    search.GetMatches(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
                }
                else if (_searchType == PelteMex.Interfaces.SearchType.Vocabulary)
                {
                    LWDataManager.LanguageManager.GetPartemeMatches(resultList, searchEntry);
                }
                else
                {
                    throw new System.Exception("Illegal search type for LanguageManager");
                }
            }
            else
            {
                search.GetMatches(resultList, searchEntry, IsSearchMatch, ScoreText, CompareResults);
                if (searchEntry.SuppressTags)
                {
                    return;
                }
                List<TagCore> tags = LWDataManager.LanguageManager.GetMatchingTagCoreList(IsSearchMatch, searchEntry);

                if (tags == null || tags.Count == 0)
                {
                    return;
                }

                // Only tags that label at least one symbol become results. Each is marked
                // SpeculativeTagMatch so CompareResults can order it by origin against direct
                // matches.
                TagReferenceType targetType = TagReferenceType.Symbol;
                foreach (TagCore tag in tags)
                {
                    if (tag.HasTaggedObjectOfType(targetType))
                    {
                        SearchResult tagResult = new SearchResult(tag, SearchResultType.Tag);
                        tagResult.ResultOrigin = ResultOriginEnum.SpeculativeTagMatch;
                        tagResult.BestString = tag.Name;
                        tagResult.ID = tag.GetCompositeName();
                        // The lowercased name is passed as the text and the original name as the
                        // literal text, so ScoreText can apply its exact-case first-letter bonus.
                        tagResult.MatchScore = ScoreText(tagResult.BestString.ToLower(), tagResult.BestString, searchEntry.SearchTerm, searchEntry.LiteralSearchTerm);
                        AddResult(resultList, tagResult, false, CompareResults);
                    }
                }
            }
        }

        private void GetTags(ISearchable search, List<SearchResult> resultList, Comparison<SearchResult> CompareResults)
        {
            return;
        }
        
        /// <summary>
        /// Null or empty arrays add nothing. Otherwise only the first tag's objects are listed,
        /// through the provider's directory query with references and without recursion.
        /// </summary>
        private void GetObjectsWithTags(ISearchable search, List<SearchResult> resultList, TagCore[] tagCores,   bool matchAll, PartOfSpeech pos)
        {
            if (tagCores == null || tagCores.Length == 0)
            {
                return;
            }

            search.GetDirectories(resultList, tagCores[0], true, false, CompareResults);
        }
        
        private void GetObjectsWithTags(ISearchable search, List<SearchResult> resultList, string[] tagIDs, bool matchAll, PartOfSpeech pos)
        {
            return;
        }


        #endregion

        #region Static Methods (Shared By Search Providers)

        /// <summary>
        /// A folder record matches if its name, any of its comma-separated tags, its creator or its
        /// description passes IsSearchMatch. They are tested in that order and the method stops at
        /// the first hit. A null searchEntry never matches, and a null propList limits the test to
        /// the name.
        /// </summary>
        public static bool IsFolderRecordMatch(string name, ProjectSys.ContentPropertyList propList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch)
        {
            if (searchEntry == null)
            {
                return false;
            }

            if (IsSearchMatch(name, searchEntry))
            {
                return true;
            }

            if (propList != null)
            {
                // The tags are stored as one comma-separated string, and the pieces are not
                // trimmed, so ' red' is tested with its leading space.
                string[] tags = propList[ProjectSys.ContentPropertyList.Type.Tags].Split(',');
                if (tags != null && tags.Length > 0)
                {
                    foreach (string str in tags)
                    {
                        if (IsSearchMatch(str, searchEntry))
                        {
                            return true;
                        }
                    }
                }

                if (IsSearchMatch(propList[ProjectSys.ContentPropertyList.Type.CreatedBy], searchEntry))
                {
                    return true;
                }

                if (IsSearchMatch(propList[ProjectSys.ContentPropertyList.Type.Description], searchEntry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text is lowercased to match the already-lowercased term. Wildcard entries must match
        /// the whole text, while plain terms may match any substring. A null text throws.
        /// </summary>
        public static bool CheckMatch(string text, SearchEntry searchEntry)
        {
            if (searchEntry.IsRegex)
            {
                return searchEntry.SearchRegex.IsMatch(text.ToLower());
            }
            return text.ToLower().Contains(searchEntry.SearchTerm);
        }

        /// <summary>
        /// Every space-separated word of the term must appear somewhere in the text, in any order:
        /// 'red car' matches 'car, red' but not 'red bus'. An empty word from a double space is
        /// contained in any string, so it never causes a miss.
        /// </summary>
        public static bool CheckMultiword(string text, SearchEntry searchEntry)
        {
            if (searchEntry.IsRegex)
            {
                return searchEntry.SearchRegex.IsMatch(text.ToLower());
            }

            string[] strArray = searchEntry.SearchTerm.Split(' ');
            string strLower = text.ToLowerInvariant();
            for (int i = 0; i < strArray.Length; i++)
            {
                if (strLower.Contains(strArray[i].Trim().ToLowerInvariant()) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A negative result means result1 sorts first. Scores of 5.0 or more come before all
        /// others. After that, the lower ResultOrigin comes first. For equal origins and the same
        /// ResultType, the order is: higher MatchScore (when result1 uses scores), then a non-null
        /// BestString first, then String.Compare on BestString. Different types sort by the lower
        /// ResultType.
        /// </summary>
        public static int CompareResults(SearchResult result1, SearchResult result2)
        {
            if (result1 == result2)
            {
                return 0;
            }

            // Example: scores of 5.001 and 4.9 put the first result ahead regardless of origin or
            // type.
            if (result1.MatchScore >= 5.0 && result2.MatchScore < 5.0)
            {
                return -1;
            }

            if (result1.MatchScore < 5.0 && result2.MatchScore >= 5.0)
            {
                return 1;
            }

            // When the origins differ, the outcome is decided here, and the type, score and string
            // checks below are skipped.
            if (result1.ResultOrigin != result2.ResultOrigin)
            {
                if (result1.ResultOrigin < result2.ResultOrigin)
                {
                    return -1;
                }

                if (result1.ResultOrigin > result2.ResultOrigin)
                {
                    return 1;
                }
            }
            else if (result1.ResultType == result2.ResultType)
            {
                if (result1.UsesMatchScore)
                {
                    if (result1.MatchScore > result2.MatchScore)
                    {
                        return -1;
                    }
                    else if (result1.MatchScore < result2.MatchScore)
                    {
                        return 1;
                    }
                }

                if (result1.BestString != null && result2.BestString == null)
                {
                    return -1;
                }

                if (result1.BestString == null && result2.BestString != null)
                {
                    return 1;
                }

                int result = String.Compare(result1.BestString, result2.BestString);
                if (result != 0)
                {
                    return result;
                }
            }
            else
            {
                if (result1.ResultType < result2.ResultType)
                {
                    return -1;
                }

                if (result1.ResultType > result2.ResultType)
                {
                    return 1;
                }
            }

            // Remaining ties are broken by hash code, so distinct results are never reported as
            // equal.
            if (result1.GetHashCode() < result2.GetHashCode())
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Scores the first occurrence of searchTerm in text and returns 0 when there is none. Both
        /// text and searchTerm are expected to be lowercased already; the literal forms only drive
        /// the bonus. Example: text 'cat' from 'Cat' and term 'ca' from 'Ca' give 2 + 2/3 + 0.001,
        /// because the match starts at 0 and 'C' equals 'C'.
        /// </summary>
        public static float ScoreText(string text, string literalText, string searchTerm, string literalSearchTerm)
        {
            int index = text.IndexOf(searchTerm);
            if (index < 0)
            {
                return 0.0F;
            }

            float matchScore = ScoreTextFast(text, index, searchTerm);

            if (index == 0 && searchTerm.Length > 0 && literalText[0] == literalSearchTerm[0] )
            {
                matchScore += 0.001F;
            }

            return matchScore;
        }

        /// <summary>
        /// Splits the term on spaces, lowercases each word with the invariant culture, and keeps
        /// the best single-word score. A double space yields an empty word, which IndexOf finds at
        /// 0 and ScoreTextFast scores 2.0 for any non-empty text.
        /// </summary>
        public static float ScoreMultiword(string text, string literalText, string searchTerm, string literalSearchTerm)
        {
            string[] strArray = searchTerm.Split(' ');
            float maximum = 0.0F;
            for (int i = 0; i < strArray.Length; i++)
            {
                string str1 = strArray[i].Trim();
                string searchTerm1 = str1.ToLowerInvariant();
                float matchScore = ScoreText(text, literalText, searchTerm1, str1);
                if (matchScore > maximum)
                {
                    maximum = matchScore;
                }
            }
            return maximum;
        }

        /// <summary>
        /// Scores fall into tiers by where the term sits. Whole text for a short term scores 5. A
        /// whole first word scores 4 plus coverage, a whole later word 3 plus. A prefix of the
        /// first word, or a short term at the start, scores 2 plus, and a prefix of a later word 1
        /// plus. Anything else scores below 1, the fraction of the text the term covers.
        /// </summary>
        public static float ScoreTextFast(string text, int index, string searchTerm)
        {
            // case 1: short search term
            if (searchTerm.Length < 3)
            {
                // Examples: term 'ab' scores 5.0 in 'ab', 2 + 2/3 in 'abc', and 2/3 in 'xab'.
                if (index == 0)
                    if (searchTerm.Length == text.Length)
                        return 5.0f;
                    else
                        return 2.0f + (float)searchTerm.Length / (float)text.Length;
                else
                    return (float)searchTerm.Length / (float)text.Length;
            }

            // case 2: word begins with term
            if (index == 0 || text[index - 1] == ' ')
            {   // find the end of the word
                // The search starts after the match, so the end found is the first space following
                // the term, or the text end when none follows.
                int wordEndIndex = text.IndexOf(' ', index + searchTerm.Length);
                if (wordEndIndex < 0)
                    wordEndIndex = text.Length;

                // special case: searchterm covers the entire found word
                if (index + searchTerm.Length == wordEndIndex)
                { // perfect match, except for perhaps capitalization
                    // Examples: 'cat' scores 4 + 3/8 = 4.375 in 'cat food' and 3 + 3/6 = 3.5 in
                    // 'my cat'. A term of three or more characters that equals the whole text
                    // reaches 5.
                    if (index == 0)
                        return 4.0f + (float)searchTerm.Length / (float)text.Length;
                    else
                        return 3.0f + (float)searchTerm.Length / (float)text.Length;
                }

                // Example: 'cat' in 'catalog item' (length 12) gives word end 7, so 2 + 0.8*3/7 +
                // 0.2*3/12 ≈ 2.39. The 0.8 weight rewards covering more of the word than of the
                // whole text.
                if (index == 0)
                    return 2.0f + 0.8F * (float)searchTerm.Length / (wordEndIndex - index) + 0.2F * (float)searchTerm.Length / text.Length;
                else
                    return 1.0f + 0.8F * (float)searchTerm.Length / (wordEndIndex - index) + 0.2F * (float)searchTerm.Length / text.Length;
            }

            // case 3: word includes term (i.e. term appears in the middle of a word)
            return (float)searchTerm.Length / (float)text.Length;
        }

        #endregion


    }
}
