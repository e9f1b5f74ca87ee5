/*
 * Carries a button's drawing output: an optional state background image, themed background shapes
 * and grid-line shapes. Dispose releases whichever parts were set and skips null ones.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class ButtonRenderData : AtomRenderData
    {
        public AtomBackgroundImageRenderData BackgroundImage { get; set; }
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> GridLines { get; set; }

        public override void Dispose()
        {
            BackgroundImage?.Dispose();
            Background?.ForEach(s => s.Dispose());
            GridLines?.ForEach(s => s.Dispose());
        }
    }
}
