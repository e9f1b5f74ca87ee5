namespace PelteMex.Atom.Render;

/// <summary>
/// Draws one atom; the second Draw maps into dc through the given matrix.
/// </summary>
public interface IAtomRenderer
{
    Atom.DrawResult Draw();
    Atom.DrawResult Draw(Core.IAtomDC dc, ref Core.AtomMatrix screenMatrix);
    void InvalidateCache();
    bool ShowCaret(Atom atom);
    bool HideCaret(Atom atom);

    // check if the rendering (usually image) overrides hit test or isVisible, 
    // returns null if rendering does not override default hit testing logic.
    bool? CustomContainsLocalPoint(System.Drawing.Point point);
    /// <summary>
    /// Null means the default rectangle test applies.
    /// </summary>
    bool? CustomIntersectsWithScreenRect(System.Drawing.Rectangle rect);
}

/// <summary>
/// A renderer for one atom type; contravariant, so a renderer of a base atom type can draw its subtypes.
/// </summary>
public interface IAtomRenderer<in TAtom> : IAtomRenderer where TAtom : Atom
{
}
