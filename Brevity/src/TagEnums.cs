namespace Brevity
{
    /// <summary>Kinds of tag class; Generic, the default, is a plain tag.</summary>
    public enum TagTypeEnum
    {
        Generic = 0,
        None,
        Library,
        Mixed,
        Any,
    }

    /// <summary>Tag class focus, as a bit mask (TagClass.HasFocus).</summary>
    public enum TagFocusEnum
    {
        Generic = 0x1,
        Symbol = 0x2,
    }

    /// <summary>The kind of a tag, as written in the binary tag stream.</summary>
    public enum TagFlavorEnum : byte
    {
        Normal = 0,
        Value,
        Relation,
        Link,
        Membership,
    }

    public enum TagNameTypeEnum
    {
        Full = 0,
        Short,
        Static,
        Series5,
    }

    public enum TagRelationClassEnum
    {
        None = 0,
    }

    /// <summary>How a relation tag ties its token to another.</summary>
    public enum TagRelationEnum
    {
        None = 0,
        Unknown,
        SymbolOf,
        HasSymbol,
        MasculineOf,
        HasMasculine,
        FeminineOf,
        HasFeminine,
        PluralOf,
        TenseOf,
        AudioOf,
        HasAudio,
        VideoOf,
        HasVideo,
        AudioOfParteme,
        HasPartemeAudio,
        VideoOfParteme,
        HasPartemeVideo,
    }
}
