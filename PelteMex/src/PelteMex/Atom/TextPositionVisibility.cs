/*
 * Whether a text position lies before, within or after the displayed part.
 */
namespace PelteMex.Atom;

public enum TextPositionVisibility
{
    BeforeDisplay = 0,
    Visible,
    AfterDisplay
}
