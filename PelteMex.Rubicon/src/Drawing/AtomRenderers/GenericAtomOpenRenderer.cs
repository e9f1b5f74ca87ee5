using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Draws a container no other renderer knows as its theme's background, border and font,
    /// then its children.
    /// </summary>
    public class GenericAtomOpenRenderer : AtomOpenRenderer<AtomOpen>
    {
        private readonly AtomOpen _atom;

        public GenericAtomOpenRenderer(AtomOpen atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            CompleteDraw(dc, GenericAtomRenderer.CreateRenderData(_atom));
        }
    }
}
