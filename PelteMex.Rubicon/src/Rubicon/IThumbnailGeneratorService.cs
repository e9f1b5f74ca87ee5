/*
 * Turns a set of atom render data into thumbnail image bytes at a target size, optionally
 * JPEG-compressed.
 */
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IThumbnailGeneratorService
    {
        byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression);
    }
}
