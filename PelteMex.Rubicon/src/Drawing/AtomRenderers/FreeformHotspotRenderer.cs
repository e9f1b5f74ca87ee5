/*
 * Draws a freeform hotspot's outline with a gray dotted pen in every mode but play. It reuses the
 * outline path that FreeformButtonRenderer.OutlinePath builds from the vertices.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Freeform hotspots paint nothing visible in play mode; elsewhere their outline is drawn
    /// gray and dotted.
    /// </summary>
    public class FreeformHotspotRenderer : FreeformButtonRenderer
    {
        private readonly FreeformHotspot _atom;

        public FreeformHotspotRenderer(FreeformHotspot atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            // In play mode the data reaches CompleteDraw with no background shapes at all.
            var renderData = new ButtonRenderData();
            if (_atom.Mode != ApplicationMode.Play)
            {
                var drawer = new ShapeDrawer();
                var pen = new Pen(Color.Gray, 2, ThemeLineStyle.Dot);
                // Fewer than three vertices enclose no area, so the client rectangle is outlined
                // instead. This matches the button renderer's fallback to a plain button.
                if (_atom.Verticies.Items.Count < 3)
                    drawer.DrawRect(_atom.ClientRect, pen);
                else
                    drawer.DrawPath(OutlinePath(_atom.Verticies), pen);
                renderData.Background = drawer.GetShapeData();
            }

            CompleteDraw(dc, renderData);
        }
    }
}
