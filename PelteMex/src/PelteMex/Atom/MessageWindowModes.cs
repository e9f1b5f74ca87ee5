namespace PelteMex.Atom;

/// <summary>
/// Scroll moves the text by lines, Page moves it a screen at a time.
/// </summary>
public enum MessageWindowScrollMode
{
    Scroll,
    Page,
    Line = Scroll,
    NoScroll,
}

public enum MessageWindowEditMode
{
    PlayMode,
    DesignMode,
    PlayAndDesignMode,
    None,
    Embedded,
    MessageWindow,
}

public enum MessageWindowSpellMode
{
    None,
    Show,              // Do not use the term "Compare"
    ShowAndSuggest,    // Do not use the term "Compare"
    AlwaysOff = None,
    AsYouType = Show,
}
