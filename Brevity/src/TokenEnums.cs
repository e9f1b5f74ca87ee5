using System;

namespace Brevity
{
    public enum TokenTypeEnum
    {
        Unknown = 0,
        None = Unknown,
        Symbol,
        Sense,
        Parteme,
        Lexeme,
        Audio,
        Video,
        Lexical,
        BodyToken,
        PersonToken,
    }

    /// <summary>
    /// Token flags. The low 8 bits are working state and are never saved (Token.ImmutableFlags).
    /// Searchable, the default of a new token, holds every flag the search filters require.
    /// </summary>
    [Flags]
    public enum TokenFlagsEnum : uint
    {
        None = 0,
        Active = 0x1,
        Viable = 0x2,
        Marked = 0x4,
        Flagged = 0x8,
        Placeholder = 0x10,
        IsHeteronym = 0x20,
        HasSearchCapital = 0x40,
        HasCapital = 0x80,
        Disabled = 0x100,
        Outdated = 0x200,
        IsLocked = 0x400,
        IsNormalized = 0x800,
        IsEditable = 0x1000,
        IsCanonical = 0x2000,
        Searchable = Active | Viable,
    }

    /// <summary>What kind of token a tag reference points at.</summary>
    public enum TagReferenceType
    {
        Unknown = 0,
        Symbol,
        Sense,
        Parteme,
        Lexeme,
        Audio,
        Video,
        Browser,
    }

    public enum StorageMethodEnum
    {
        Unknown = 0,
        ClassicBinary,
        MinimalBinary,
        ClassicXML,
        MinimalXML,
        ReadableXML,
        VerboseXML,
    }

    public enum LexemeExportEnum
    {
        None = 0,
        EnglishOnly,
        All,
    }

    public enum SenseLabelSortEnum
    {
        UseSenseOrder = 0,
        UseAlphabetic,
        UseLegacyInfo,
    }

    public enum DictionaryStyleEnum
    {
        Default = 0,
        None,
        Label,
        Word,
        Short,
        Narrative,
        All,
    }
}
