/*
 * One region of the screen model, holding its bounding box, flags, highlight and zoom state, and
 * target atom.
 */
namespace PelteMex.Atom;

using System.Drawing;

public interface IScreenModelItem
{
    string? AudioCue { get; set; }

    Rectangle BoundingBox { get; set; }

    ScreenModelItemFlags Flags { get; set; }

    bool Highlighted { get; set; }

    bool Zoomed { get; set; }

    HighlightStyle HighlightStyle { get; set; }

    Color HighlightColor { get; set; }

    int Identifier { get; set; }

    string? ExternalId { get; }

    Atom? TargetAtom { get; set; }

    bool IsInjected { get; }

    int PendingSelectionPercentage { get; set; }

    /// <summary>
    /// InputMethod.DoSelection calls this when IsInjected is true, instead of sending OnSelect Down
    /// and Up.
    /// </summary>
    void DoExternalSelection();
}
