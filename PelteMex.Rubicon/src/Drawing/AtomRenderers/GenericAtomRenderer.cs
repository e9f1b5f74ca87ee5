/*
 * Builds an atom's render data from its theme: the theme helper gives a brush and pen for the
 * atom's local rectangle, and the atom's own text colours and font complete it.
 * GenericAtomOpenRenderer calls CreateRenderData too, so both renderers draw alike.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Draws an atom no other renderer knows as its theme's background, border and font.
    /// </summary>
    public class GenericAtomRenderer : AtomRendererBase<Atom.Atom>
    {
        private readonly Atom.Atom _atom;

        public GenericAtomRenderer(Atom.Atom atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            CompleteDraw(dc, CreateRenderData(_atom));
        }

        /// <summary>
        /// Each call builds fresh data, including a new AtomFont made from the atom's font.
        /// </summary>
        internal static GenericAtomRenderData CreateRenderData(Atom.Atom atom)
        {
            // A disabled atom is drawn in the Disabled state, and every enabled atom in Normal.
            // The theme is never asked for a hover or pressed look here.
            ThemeHelper.GetBrushAndPen(atom.LocalRect, atom.ThemePropHelper, null,
                atom.Enabled ? ControlState.Normal : ControlState.Disabled, out Brush brush, out Pen pen);
            return new GenericAtomRenderData
            {
                Background = brush,
                Border = pen,
                FontColor = atom.TextColor,
                FontBgColor = atom.TextBackgroundColor,
                Font = new AtomFont(atom.Font),
            };
        }
    }
}
