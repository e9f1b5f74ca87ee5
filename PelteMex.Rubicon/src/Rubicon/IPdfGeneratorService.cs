/*
 * Builds PDF bytes from rendered print pages, the same PrintPageRenderData type that PrintAllPages
 * returns, in blocking and Task-based forms with optional JPEG compression.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Printing;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IPdfGeneratorService
    {
        byte[] GeneratePdf(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression);

        Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool useJpegCompression);
    }
}
