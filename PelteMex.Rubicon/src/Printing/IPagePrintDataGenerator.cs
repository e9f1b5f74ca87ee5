using System;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// A print data generator handles converting a Rubicon page into a format that can be consumed by PDF generation.
    /// Use it to print one page at a time, caching the render atoms an external consumer probably doesn't require.
    /// </summary>
    [RubiconObjectProxyable]
    public interface IPagePrintDataGenerator : IDisposable
    {
        /// <summary>
        /// Renders one page by atom id; the generator must be disposed to release cached render
        /// atoms.
        /// </summary>
        PrintPageRenderData PrintPage(string pageId);
        /// <summary>
        /// Offset shifts the page content before rendering.
        /// </summary>
        PrintPageRenderData PrintPage(string pageId, System.Drawing.PointF offset);
    }
}
