/*
 * Option sets for searching, filtering and sorting, plus the origin and flags of a search result.
 * Most members count up from 0 in the order they are declared. Several enums add alias names that
 * reuse an earlier member's value instead of adding a new one.
 */
using System;

namespace Brevity
{
    public enum SearchTypeEnum
    {
        Anything = 0,
        IDList,
        LabelAnywhere,
        LabelStart,
        LabelExact,
        LabelEnd,
        LabelWildcard,
        LabelExpression,
        LabelAlphacard,
        WordStart,
        WordExact,
        WordEnd,
        WordWildcard,
        WordExpression,
        WordAlphacard,
        /// <summary>
        /// Exact is 4 (LabelExact), StartsWith is 3 (LabelStart) and Composite is 10 (WordExact).
        /// Each alias compares equal to its target, and Enum.ToString may return either name.
        /// </summary>
        Exact = LabelExact,
        StartsWith = LabelStart,
        Composite = WordExact,
    }

    public enum SearchMethodEnum
    {
        SymbolsViaSymbols = 0,
        SymbolsViaLemmas,
        SymbolsViaLemmasAndSymbols,
        SymbolsViaSounds,
        SensesViaSenses,
        SensesViaLemmas,
        SensesViaSymbols,
        SensesViaSounds,
        PartemesViaLemmas,
        PartemesViaSounds,
        LexemesViaLemmas,
        AudiosViaAudios,
        AudiosViaLemmas,
        VideosViaVideos,
        VideosViaLemmas,
        /// <summary>
        /// Weighted is 1 (SymbolsViaLemmas) and Literal is 8 (PartemesViaLemmas). Inserting members
        /// above these shifts their stored numbers.
        /// </summary>
        Weighted = SymbolsViaLemmas,
        Literal = PartemesViaLemmas,
    }

    public enum SearchSequenceEnum
    {
        TermOnly = 0,
        TermThenSentence,
        SentenceOnly,
        Alpha = TermThenSentence,
        Bucket = TermOnly,
    }

    public enum SearchSourceEnum
    {
        Raw = 0,
        Root,
    }

    public enum ResultOriginEnum
    {
        NameMatch = 0,
        ContentMatch,
        CurrentTagMatch,
        CurrentCategoryMatch,
        SpeculativeTagMatch,
        OmicronMatch,
    }

    /// <summary>
    /// These values are bits to be combined with OR. NoFlags (0) means no bit is set, so the next
    /// flag would take 0x2.
    /// </summary>
    [Flags]
    public enum ResultFlagEnum
    {
        NoFlags = 0,
        CapitalizationMismatch = 0x1,
    }

    public enum SortTypeEnum
    {
        Alphabetic = 0,
        MatchPerfect,
        MatchClass,
        Origin,
        Source,
        SymbolID,
        SenseID,
        PartemeID,
        LexemeID,
        AudioID,
        VideoID,
        PartemeFrequency,
        SymbolInSenseOrder,
        PartemeInLemmaOrder,
        LexemeInPartemeOrder,
        /// <summary>
        /// SortRule.IsTagBased counts the five members from TagClass through FamilyTag as tag-based
        /// keys.
        /// </summary>
        TagClass,
        TagClassPlus,
        TagClassStyle,
        ExactTag,
        FamilyTag,
    }

    public enum FilterTypeEnum
    {
        Custom = 0,
        ExactTag,
        FamilyTag,
        SymbolFamilyTag,
        SenseFamilyTag,
        ExactRelationTag,
        FamilyRelationTag,
        MembershipTag,
        ValueTag,
        IsCanonical,
        Irregular,
        POS,
        Alphacard,
        Mixed,
        Fail,
        FilterExact = ExactTag,
        FilterFamily = FamilyTag,
    }

    public enum FilterGrabEnum
    {
        Include = 0,
        Symbol,
    }
}
