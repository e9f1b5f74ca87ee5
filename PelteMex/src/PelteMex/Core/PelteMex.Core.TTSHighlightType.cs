namespace PelteMex.Core;

/// <summary>
/// Members are implicitly numbered from zero, so None is the default value; combined modes are
/// separate members, not bit flags, and cannot be OR-ed together.
/// </summary>
public enum TTSHighlightType
{
    /// <summary>
    /// There will be no highlighting.
    /// </summary>
    None,
    /// <summary>
    /// The current word being spoken will be highlighted.
    /// </summary>
    HighlightWord,
    /// <summary>
    /// The current word being spoken (as well as any intervening symbols) will be highlighted.
    /// </summary>
    HighlightWordAndSymbol,
    /// <summary>
    /// The current sentence being spoken will be highlighted.
    /// </summary>
    HighlightSentence,
    /// <summary>
    /// The current sentence being spoken will be highlighted, as well as the current word being spoken
    /// within that sentence.
    /// </summary>
    HighlightSentenceAndWord,
    Text = HighlightWord,
    PosRange = HighlightWord,
    SymbolButton = HighlightWordAndSymbol,
    Sentence = HighlightSentence,
    TwoRangeSentence = HighlightSentenceAndWord,
    SentenceAndWord = HighlightSentenceAndWord
}
