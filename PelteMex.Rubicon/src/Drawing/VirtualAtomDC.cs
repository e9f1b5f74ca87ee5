using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The drawing context of a host with no visible surface: atoms lay out and draw as usual,
    /// but their render data is not kept, since no front end reads it.
    /// </summary>
    public class VirtualAtomDC : AtomDC
    {
        public VirtualAtomDC(ITextMeasurementService textMeasurementService)
            : base(textMeasurementService)
        {
        }

        public override void AddRendererUpdate(AtomRenderData renderData)
        {
            renderData.Dispose();
        }
    }
}
