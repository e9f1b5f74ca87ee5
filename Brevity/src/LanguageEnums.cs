namespace Brevity
{
    /// <summary>
    /// Languages by ID. CultureBoss keeps its languages in an array of 45 slots indexed by this
    /// value, so the real languages and BadLanguage take 0..44; the rest stand outside it.
    /// </summary>
    public enum LanguageID
    {
        English = 0,
        Spanish,
        German,
        French,
        Norwegian,
        Dutch,
        Polish,
        Portuguese,
        Swedish,
        Italian,
        Danish,
        Catalan,
        English_UK,
        Finnish,
        Hmong,
        English_AU,
        Hungarian,
        Russian,
        Turkish,
        Czech,
        Korean,
        Hebrew,
        Arabic,
        Japanese,
        Chinese_Simplified,
        Vietnamese,
        Chinese_Cantonese,
        Swahili,
        Portuguese_Brazil,
        Tagalog,
        Farsi,
        Greek,
        Ukrainian,
        Slovak,
        Croatian,
        Serbian,
        Afrikaans,
        Zulu,
        Spanish_Castilian,
        English_NZ,
        Hindi,
        Bengali,
        Punjabi,
        Urdu,
        BadLanguage = 44,
        Bilingual = 100,
        Unknown = -1,
        UnknownLanguage = Unknown,
        AmericanEnglish = English,
    }

    /// <summary>Which noun genders a language has.</summary>
    public enum NounGenderEnum
    {
        Unknown = 0,
        None,
        MasculineFeminine,
        MasculineFeminineNeuter,
        CommonNeuter,
    }

    /// <summary>Parts of speech, as a bit mask: a parteme matches a POS when they share a bit.</summary>
    public enum PartOfSpeech : uint
    {
        Unknown = 0,
        Noun = 0x1,
        Verb = 0x2,
        Adjective = 0x4,
        Adverb = 0x8,
        Pronoun = 0x10,
        Preposition = 0x20,
        Conjunction = 0x40,
        Interjection = 0x80,
        Article = 0x100,
        Number = 0x200,
        ProperNoun = 0x400,
        PluralNoun = 0x800,
        Auxiliary = 0x1000,
        Contraction = 0x2000,
        Letter = 0x4000,
        Phrase = 0x8000,
        Sentence = 0x10000,
        Song = 0x20000,
        Function = 0x40000,
        VerbTense = 0x80000,
        Other = 0x100000,
        All = 0x1FFFFF,
    }

    /// <summary>
    /// Affix and parteme qualifiers, as a bit mask. Unknown and None carry no group bit, so they
    /// match every affix; Grouped is the union of the group bits.
    /// </summary>
    public enum QualifierEnum : uint
    {
        Unknown = 0,
        None = 0,
        Group1 = 0x1,
        Group2 = 0x2,
        Group3 = 0x4,
        Group4 = 0x8,
        Group5 = 0x10,
        Group6 = 0x20,
        Group7 = 0x40,
        Group8 = 0x80,
        Group9 = 0x100,
        Group10 = 0x200,
        Group11 = 0x400,
        Group12 = 0x800,
        Group13 = 0x1000,
        Group14 = 0x2000,
        Group15 = 0x4000,
        Grouped = 0x7FFF,
        Gendered = 0x8000,
        Anything = 0x80000000,
    }
}
