using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// The filters a search applies to tokens. Its tag filters are joined by AND, each filter
    /// being an OR of rules. They are written for symbols: a sense passes a filter when it or one
    /// of its symbols passes. ID lists restrict each token type to the listed IDs.
    /// </summary>
    public class MediaFilter
    {
        private bool _passesAllSymbols = true;

        public LanguageModel ParentModel { get; set; }
        public List<Filter> SymbolFilterList { get; set; } = new List<Filter>();

        /// <summary>
        /// Set when no symbol may pass, such as when no library is included.
        /// </summary>
        public bool FailAllSymbols { get; set; }

        public List<int> SymbolIDList { get; private set; }
        public List<int> SenseIDList { get; private set; }
        public List<int> PartemeIDList { get; private set; }
        public List<int> LexemeIDList { get; private set; }
        public List<int> AudioIDList { get; private set; }
        public List<int> VideoIDList { get; private set; }

        /// <summary>
        /// The rule that the last AddFamilyTag or AddExactTag added.
        /// </summary>
        public FilterRule MostRecentFilterRule { get; private set; }

        /// <summary>
        /// True while every filter holds a single plain family-tag rule (an empty filter list
        /// included).
        /// </summary>
        public bool IsRudimentary
        {
            get
            {
                foreach (Filter filter in SymbolFilterList)
                {
                    if (!filter.IsRudimentary)
                        return false;
                }
                return true;
            }
        }

        public MediaFilter(LanguageModel model)
        {
            ParentModel = model;
        }

        public void ClearAll()
        {
            SymbolFilterList.Clear();
            MostRecentFilterRule = null;
            FailAllSymbols = false;
            ResetIDFilters();
            ResetPassAllFlags();
        }

        public void ResetIDFilters()
        {
            SymbolIDList = null;
            SenseIDList = null;
            PartemeIDList = null;
            LexemeIDList = null;
            AudioIDList = null;
            VideoIDList = null;
        }

        /// <summary>
        /// Recomputes whether the tag filters can be skipped; run after changing SymbolFilterList
        /// directly.
        /// </summary>
        public void ResetPassAllFlags()
        {
            _passesAllSymbols = SymbolFilterList.Count == 0;
        }

        public void SetSymbolIDList(List<int> idList) { SymbolIDList = idList; }
        public void SetSenseIDList(List<int> idList) { SenseIDList = idList; }
        public void SetPartemeIDList(List<int> idList) { PartemeIDList = idList; }
        public void SetLexemeIDList(List<int> idList) { LexemeIDList = idList; }
        public void SetAudioIDList(List<int> idList) { AudioIDList = idList; }
        public void SetVideoIDList(List<int> idList) { VideoIDList = idList; }

        /// <summary>
        /// Passes tokens carrying this tag or one below it.
        /// </summary>
        public FilterRule AddFamilyTag(TagCore tagCore)
        {
            return AddTagRule(new FilterRule(FilterTypeEnum.FamilyTag, tagCore));
        }

        /// <summary>
        /// The same by the tag's composite name; a name the model does not know adds nothing.
        /// </summary>
        public FilterRule AddFamilyTag(string compositeName)
        {
            TagCore tagCore = ParentModel.TagBoss.GetTagCore(compositeName);
            return tagCore == null ? null : AddFamilyTag(tagCore);
        }

        /// <summary>
        /// Passes tokens carrying exactly this tag.
        /// </summary>
        public FilterRule AddExactTag(TagCore tagCore)
        {
            return AddTagRule(new FilterRule(FilterTypeEnum.ExactTag, tagCore));
        }

        /// <summary>
        /// A rule joins, by OR, the plain filter already held for its tag class; otherwise it
        /// starts a filter of its own, joined to the others by AND.
        /// </summary>
        private FilterRule AddTagRule(FilterRule filterRule)
        {
            Filter classFilter = null;
            foreach (Filter filter in SymbolFilterList)
            {
                if (!filter.IsNegated && filter.TagClass != null && filter.TagClass == filterRule.TagClass)
                {
                    classFilter = filter;
                    break;
                }
            }
            if (classFilter == null)
                SymbolFilterList.Add(new Filter(filterRule));
            else
                classFilter.AddFilterRule(filterRule);
            MostRecentFilterRule = filterRule;
            ResetPassAllFlags();
            return filterRule;
        }

        private static bool PassesIDList(List<int> idList, Token token)
        {
            return idList == null || idList.Contains(token.ID);
        }

        public bool PassesSymbolFilter(Symbol symbol)
        {
            if (FailAllSymbols || !PassesIDList(SymbolIDList, symbol))
                return false;
            if (_passesAllSymbols)
                return true;
            foreach (Filter filter in SymbolFilterList)
            {
                if (!filter.PassesFilter(symbol))
                    return false;
            }
            return true;
        }

        public bool PassesSenseFilter(Sense sense)
        {
            if (!PassesIDList(SenseIDList, sense))
                return false;
            if (_passesAllSymbols)
                return true;
            foreach (Filter filter in SymbolFilterList)
            {
                if (filter.PassesFilter(sense))
                    continue;
                bool symbolPasses = false;
                for (int i = 0; i < sense.SymbolCount && !symbolPasses; i++)
                    symbolPasses = filter.PassesFilter(sense.Symbols[i]);
                if (!symbolPasses)
                    return false;
            }
            return true;
        }

        public bool PassesPartemeFilter(Parteme parteme) { return PassesIDList(PartemeIDList, parteme); }
        public bool PassesLexemeFilter(Lexeme lexeme) { return PassesIDList(LexemeIDList, lexeme); }
        public bool PassesAudioFilter(Audio audio) { return PassesIDList(AudioIDList, audio); }
        public bool PassesVideoFilter(Video video) { return PassesIDList(VideoIDList, video); }
    }
}
