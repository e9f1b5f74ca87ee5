/*
 * Draws on-screen feedback for screen-model items, atoms and arbitrary rectangles: highlights with
 * style, color and zoom, and a pending-selection percentage. Each call reports its outcome as a
 * bool.
 */
namespace PelteMex.Atom;

using System.Drawing;

public interface IScreenModelHelper
{
    bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
    bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious);
    bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious);
    bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
    /// <summary>
    /// The percentage here is an unsigned ushort, while IScreenModelItem keeps
    /// PendingSelectionPercentage as an int.
    /// </summary>
    bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor);
}
