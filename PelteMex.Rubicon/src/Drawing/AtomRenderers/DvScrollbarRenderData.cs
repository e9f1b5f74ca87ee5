/*
 * Carries a scroll bar's drawing output as one list of shapes. The list starts empty rather than
 * null, and Dispose releases each shape in it.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class DvScrollbarRenderData : AtomRenderData
    {
        public List<IDrawShape> Shapes { get; set; }

        public DvScrollbarRenderData()
        {
            Shapes = new List<IDrawShape>();
        }

        public override void Dispose()
        {
            Shapes?.ForEach(s => s.Dispose());
        }
    }
}
