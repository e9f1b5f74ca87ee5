/*
 * Extends smart symbol render data with the symbol and label rectangles in tab space and the
 * label's render data; Dispose releases the base data first and then the label data, which may be
 * null.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class TabSmartSymRenderData : SmartSymRenderData
    {
        public AtomRectF TabSpaceSymbolRect { get; set; }
        public AtomRectF TabSpaceLabelRect { get; set; }

        public LabelRenderData LabelRenderData { get; set; }

        public override void Dispose()
        {
            base.Dispose();
            LabelRenderData?.Dispose();
        }
    }
}
