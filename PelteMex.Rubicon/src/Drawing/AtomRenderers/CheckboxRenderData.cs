/*
 * Carries a check box's drawing output: background, frame and check shapes, the rectangles the
 * frame and check occupy, or an image shape when the box uses its own symbol. Dispose releases
 * every part that was set.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class CheckboxRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> Frame { get; set; }
        public List<IDrawShape> Check { get; set; }
        public AtomRect FrameRect { get; set; }
        public AtomRect CheckRect { get; set; }
        public ImageDrawShape Image { get; set; }

        public override void Dispose()
        {
            Image?.Dispose();
            Background?.ForEach(s => s.Dispose());
            Frame?.ForEach(s => s.Dispose());
            Check?.ForEach(s => s.Dispose());
        }
    }
}
