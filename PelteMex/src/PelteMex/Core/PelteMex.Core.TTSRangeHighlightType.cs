/*
 * Styles for drawing the highlighted text range during speech.
 */
namespace PelteMex.Core;

public enum TTSRangeHighlightType
{
    FillColor,
    OutlineColor,
    Invert,
    TextColor,
    Foreground = TextColor,
    /// <summary>
    /// Foreground reuses TextColor's value 3, so None takes 4, not 5.
    /// </summary>
    None,
    Bold,
    Selection,
    Preemptive
}
