using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// An atom drawn inside another atom's shapes, carried as that atom's own render data.
    /// </summary>
    public class AtomDrawShape : IDrawShape
    {
        public AtomDrawShape(string atomId, List<AtomRenderData> renderData)
        {
            AtomId = atomId;
            RenderData = renderData;
        }

        public ShapeDrawType Type => ShapeDrawType.Atom;

        public string AtomId { get; }
        public List<AtomRenderData> RenderData { get; }

        public void Dispose()
        {
            RenderData?.ForEach(r => r.Dispose());
        }
    }
}
