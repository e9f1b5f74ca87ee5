/*
 * Sorts search results by an ordered list of sort rules, where the first rule that tells two
 * results apart decides. Tag-based rules are not checked during comparison. ScoreResults must run
 * first and pack each result's passes into Score1, one bit per tag-based rule in list order.
 * CompareResults then reads those bits back in the same order. Because bit positions follow rule
 * order, ScoreResults has to be rerun after any rule is added, removed or moved. Other rules
 * compare result fields directly, and ActiveLanguage sets the culture that label comparisons use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brevity
{
    /// <summary>
    /// Orders search results by a list of sort rules, the first rule deciding first.
    /// </summary>
    public class MediaSorter
    {
        /// <summary>
        /// Read by CompareNullLast for every label comparison; it stays invariant until
        /// ActiveLanguage is given a language whose ISOName .NET recognises.
        /// </summary>
        private CultureInfo _culture = CultureInfo.InvariantCulture;
        private Language _activeLanguage;

        public LanguageModel ParentModel { get; set; }
        public List<SortRule> SortRuleList { get; set; } = new List<SortRule>();

        /// <summary>
        /// The language whose culture orders labels alphabetically; a language .NET does not
        /// know sorts by the invariant culture.
        /// </summary>
        public Language ActiveLanguage
        {
            get { return _activeLanguage; }
            set
            {
                // The culture is reset to invariant before the lookup, so a null language or an
                // unknown name never leaves the previous language's culture in place.
                _activeLanguage = value;
                _culture = CultureInfo.InvariantCulture;
                try
                {
                    if (value != null)
                        _culture = CultureInfo.GetCultureInfo(value.ISOName);
                }
                catch (CultureNotFoundException)
                {
                }
            }
        }

        public MediaSorter(LanguageModel model)
        {
            ParentModel = model;
        }

        public void ClearAll()
        {
            SortRuleList.Clear();
        }

        public SortRule AddSortRule(SortRule sortRule)
        {
            // Rules are appended, so a rule added here only decides where every earlier rule ties.
            SortRuleList.Add(sortRule);
            return sortRule;
        }

        public SortRule AddSortType(SortTypeEnum sortType)
        {
            return AddSortRule(new SortRule(sortType));
        }

        /// <summary>
        /// Adds the rule only when no rule of that type and tag core is there yet.
        /// </summary>
        public void AddSortTypeIfNovel(SortTypeEnum sortType, TagCore tagCore)
        {
            if (FindSortRule(sortType, tagCore) == null)
                AddSortRule(new SortRule(sortType, tagCore));
        }

        /// <summary>
        /// Puts results carrying this tag (or, with useFamily, a tag under it) first.
        /// </summary>
        public SortRule AddSortTag(TagCore tagCore, bool useFamily)
        {
            SortRule sortRule = new SortRule(useFamily ? SortTypeEnum.FamilyTag : SortTypeEnum.ExactTag, tagCore);
            // With symbol focus, GetTaggedToken reads only the result's Symbol, so a result
            // without a symbol never passes this rule.
            if (tagCore.TagClass.HasFocus(TagFocusEnum.Symbol))
                sortRule.TagFocus = TagFocusEnum.Symbol;
            return AddSortRule(sortRule);
        }

        /// <summary>
        /// Null when the model has no tag at that path.
        /// </summary>
        public SortRule AddSortExactTag(string tagPath)
        {
            TagCore tagCore = ParentModel.TagBoss.GetTagCore(tagPath);
            if (tagCore == null)
                return null;
            return AddSortTag(tagCore, false);
        }

        public void ReverseSort()
        {
            // Only the first rule flips; later rules, which only break ties, keep their direction.
            if (SortRuleList.Count > 0)
                SortRuleList[0].IsReversed = !SortRuleList[0].IsReversed;
        }

        /// <summary>
        /// Moves the rule of that type and tag class to the front, adding it when missing.
        /// </summary>
        public void PrioritizeSortRule(SortTypeEnum sortType, TagCore tagCore)
        {
            // Removing before inserting keeps the rule from appearing twice. Since tag bits are
            // numbered in list order, scores computed earlier no longer line up, and ScoreResults
            // must run again.
            SortRule sortRule = FindSortRule(sortType, tagCore);
            if (sortRule == null)
                sortRule = new SortRule(sortType, tagCore);
            else
                SortRuleList.Remove(sortRule);
            SortRuleList.Insert(0, sortRule);
        }

        private SortRule FindSortRule(SortTypeEnum sortType, TagCore tagCore)
        {
            foreach (SortRule sortRule in SortRuleList)
            {
                // The first rule matching both the sort type and the tag core is returned.
                if (sortRule.SortType == sortType && sortRule.TagCore == tagCore)
                    return sortRule;
            }
            return null;
        }

        /// <summary>
        /// Records in each result's Score1 which tag rules it passes (one bit a rule, in rule
        /// order), for CompareResults to read.
        /// </summary>
        public void ScoreResults(List<SearchResult> resultList, SearchBoss searchBoss)
        {
            foreach (SearchResult result in resultList)
            {
                int score = 0;
                int bit = 1;
                foreach (SortRule sortRule in SortRuleList)
                {
                    // Non-tag rules take no bit, so bits count tag-based rules only: with rules
                    // [Alphabetic, ExactTag A, FamilyTag B], A gets bit 1 and B gets bit 2.
                    if (!sortRule.IsTagBased)
                        continue;
                    if (PassesTagRule(sortRule, result))
                        score |= bit;
                    bit <<= 1;
                    // After 32 shifts the int bit becomes 0, so at most 32 tag-based rules are
                    // recorded.
                    if (bit == 0)
                        break;
                }
                result.Score1 = score;
            }
        }

        public int CompareResults(SearchResult result1, SearchResult result2)
        {
            int bit = 1;
            foreach (SortRule sortRule in SortRuleList)
            {
                int comparison;
                if (sortRule.IsTagBased)
                {
                    // Computed as result2's bit minus result1's, so the result that passes sorts
                    // first: result1 passing and result2 not gives 0 - 1 = -1.
                    comparison = (result2.Score1 & bit) != 0 ? 1 : 0;
                    comparison -= (result1.Score1 & bit) != 0 ? 1 : 0;
                    // For class-based tag rules, a tie on the bit falls back to the tag names,
                    // with a missing name last. Exact and family rules have no name to order by
                    // and stay tied.
                    if (comparison == 0 && sortRule.SortType != SortTypeEnum.ExactTag && sortRule.SortType != SortTypeEnum.FamilyTag)
                        comparison = CompareNullLast(GetTagName(sortRule, result1), GetTagName(sortRule, result2));
                    // Advances only on tag-based rules, matching how ScoreResults handed out the
                    // bits; past the 32nd such rule the bit is 0, so those rules tie on it.
                    bit <<= 1;
                }
                else
                    comparison = CompareBy(sortRule.SortType, result1, result2);
                // The first non-zero comparison wins, and IsReversed negates only that rule's
                // verdict.
                if (comparison != 0)
                    return sortRule.IsReversed ? -comparison : comparison;
            }
            return 0;
        }

        private int CompareBy(SortTypeEnum sortType, SearchResult result1, SearchResult result2)
        {
            switch (sortType)
            {
                case SortTypeEnum.Alphabetic:
                    return CompareNullLast(result1.BestString, result2.BestString);
                case SortTypeEnum.MatchPerfect:
                    // A match score of 5 or more counts as perfect, and perfect results come
                    // first. Two perfect or two imperfect results tie.
                    return (result2.MatchScore >= 5 ? 1 : 0) - (result1.MatchScore >= 5 ? 1 : 0);
                case SortTypeEnum.MatchClass:
                    // Compared by whole class, higher first: 4.7 and 4.2 both floor to 4 and tie,
                    // while 5.1 sorts ahead of 4.9.
                    return Math.Floor(result2.MatchScore).CompareTo(Math.Floor(result1.MatchScore));
                case SortTypeEnum.Origin:
                    return result1.ResultOrigin.CompareTo(result2.ResultOrigin);
                case SortTypeEnum.Source:
                    return result1.SearchSource.CompareTo(result2.SearchSource);
                case SortTypeEnum.SymbolID:
                    // IDs ascend, and a result lacking that token sorts after those that have it.
                    return CompareIDs(result1.Symbol, result2.Symbol);
                case SortTypeEnum.SenseID:
                    return CompareIDs(result1.Sense, result2.Sense);
                case SortTypeEnum.LexemeID:
                    return CompareIDs(result1.Lexeme, result2.Lexeme);
                case SortTypeEnum.PartemeID:
                case SortTypeEnum.PartemeInLemmaOrder:
                    // Both sort types order by the parent parteme's ID.
                    return CompareIDs(result1.Lexeme?.ParentParteme, result2.Lexeme?.ParentParteme);
                case SortTypeEnum.AudioID:
                    return CompareIDs(result1.Audio, result2.Audio);
                case SortTypeEnum.VideoID:
                    return CompareIDs(result1.Video, result2.Video);
                case SortTypeEnum.PartemeFrequency:
                    // Higher frequency comes first, and a missing parteme counts as frequency 0.
                    return (result2.Lexeme?.ParentParteme?.Frequency ?? 0).CompareTo(result1.Lexeme?.ParentParteme?.Frequency ?? 0);
                case SortTypeEnum.LexemeInPartemeOrder:
                    // Orders by the lexeme's position in its parent parteme's lexeme array,
                    // earlier first; a lexeme not found there sorts last.
                    return IndexIn(result1.Lexeme?.ParentParteme?.Lexemes, result1.Lexeme)
                        .CompareTo(IndexIn(result2.Lexeme?.ParentParteme?.Lexemes, result2.Lexeme));
                case SortTypeEnum.SymbolInSenseOrder:
                    return IndexIn(result1.Sense?.Symbols, result1.Symbol)
                        .CompareTo(IndexIn(result2.Sense?.Symbols, result2.Symbol));
                default:
                    return 0;
            }
        }

        private int CompareNullLast(string string1, string string2)
        {
            // A null string sorts after any non-null one, and two nulls tie.
            if (string1 == null)
                return string2 == null ? 0 : 1;
            if (string2 == null)
                return -1;
            // The ordinal comparison breaks ties between strings that differ only in case. So
            // "Apple" (code 65) sorts before "apple" (code 97), and the order stays stable across
            // calls.
            int comparison = string.Compare(string1, string2, _culture, CompareOptions.IgnoreCase);
            return comparison != 0 ? comparison : string.CompareOrdinal(string1, string2);
        }

        private static int CompareIDs(Token token1, Token token2)
        {
            // A null token counts as int.MaxValue so it sorts last; a real token whose ID is
            // int.MaxValue ties with it.
            return (token1 == null ? int.MaxValue : token1.ID).CompareTo(token2 == null ? int.MaxValue : token2.ID);
        }

        private static int IndexIn<T>(T[] array, T item)
        {
            // Missing arrays, missing items and items not found all map to int.MaxValue, so they
            // sort after any found position.
            int index = (array == null || item == null) ? -1 : Array.IndexOf(array, item);
            return index < 0 ? int.MaxValue : index;
        }

        /// <summary>
        /// The token whose tags a rule reads: the symbol for symbol-focused rules, otherwise the
        /// result's first token.
        /// </summary>
        private static Token GetTaggedToken(SortRule sortRule, SearchResult result)
        {
            if (sortRule.TagFocus == TagFocusEnum.Symbol)
                return result.Symbol;
            // Otherwise the token is the first present among symbol, sense, audio, video and
            // lexeme, in that order.
            return (Token)result.Symbol ?? (Token)result.Sense ?? (Token)result.Audio ?? (Token)result.Video ?? result.Lexeme;
        }

        private static bool PassesTagRule(SortRule sortRule, SearchResult result)
        {
            Token token = GetTaggedToken(sortRule, result);
            // A result with no such token, a token without tags, or a rule without a tag core
            // fails the rule and gets no bit.
            if (token == null || !token.HasTags || sortRule.TagCore == null)
                return false;
            foreach (Tag tag in token.Tags)
            {
                switch (sortRule.SortType)
                {
                    case SortTypeEnum.ExactTag:
                        if (tag.TagCore == sortRule.TagCore)
                            return true;
                        break;
                    case SortTypeEnum.FamilyTag:
                        if (tag.TagCore.IsDescendantOf(sortRule.TagCore))
                            return true;
                        break;
                    // For class rules the rule's TagCore is compared with each tag's TagClass, so
                    // the rule holds a tag class; TagClassStyle also requires the rule's Style.
                    case SortTypeEnum.TagClassStyle:
                        if (tag.TagCore.TagClass == sortRule.TagCore && tag.TagCore.Style == sortRule.Style)
                            return true;
                        break;
                    default:
                        if (tag.TagCore.TagClass == sortRule.TagCore)
                            return true;
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// The name of the token's first tag in the rule's class (the full tag with its value or
        /// relation for TagClassPlus), or null.
        /// </summary>
        private static string GetTagName(SortRule sortRule, SearchResult result)
        {
            Token token = GetTaggedToken(sortRule, result);
            if (token == null || !token.HasTags)
                return null;
            foreach (Tag tag in token.Tags)
            {
                // Only the first tag of the class counts, even when the token has several.
                if (tag.TagCore.TagClass == sortRule.TagCore)
                    return sortRule.SortType == SortTypeEnum.TagClassPlus ? tag.GetExtendedName() : tag.TagCore.GetCompositeName();
            }
            return null;
        }
    }
}
