using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// One printed page for the host's PDF and print callbacks: where it lands on the paper and
    /// its atoms' render data at that scale.
    /// </summary>
    public class PrintPageRenderData
    {
        public string PageId { get; set; }
        public PrintPageSizeInfo Size { get; set; }
        public List<AtomRenderData> RenderData { get; set; }
    }
}
