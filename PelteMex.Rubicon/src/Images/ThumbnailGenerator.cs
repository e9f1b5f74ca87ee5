/*
 * Renders atoms and pages to image bytes. It asks the render data generator for render data at a
 * scale, works out the output size, and hands both to the thumbnail service, with optional JPEG
 * compression. Thumbnails fit the atom's Size into 512 units, while GenerateImage uses the
 * caller's scale and the bounding box instead.
 */
using System;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Images
{
    public class ThumbnailGenerator : IThumbnailGenerator, IAtomImageGenerator
    {
        private readonly IThumbnailGeneratorService _thumbnailGeneratorService;
        private readonly IRenderDataGenerator _renderDataGenerator;
        private const float ThumbnailSize = 512;

        public ThumbnailGenerator(
            IThumbnailGeneratorService thumbnailGeneratorService,
            IRenderDataGenerator renderDataGenerator)
        {
            _thumbnailGeneratorService = thumbnailGeneratorService;
            _renderDataGenerator = renderDataGenerator;
        }

        public byte[] GenerateThumbnail(Page page, bool forceJpegCompression)
        {
            // A Page goes through the same Atom path as any other atom.
            return GetThumbnail(page, forceJpegCompression);
        }

        public byte[] GenerateThumbnail(Atom.Atom atom)
        {
            return GetThumbnail(atom, false);
        }

        private byte[] GetThumbnail(Atom.Atom atom, bool useJpegCompression)
        {
            // This is a uniform scale that fits the longer side into 512. An atom 1024 by 768
            // gives min(0.5, 0.667) = 0.5 and a 512 by 384 thumbnail. A zero dimension makes its
            // float ratio infinite, so Min picks the other side.
            var scale = Math.Min(ThumbnailSize / atom.Size.Width, ThumbnailSize / atom.Size.Height);

            var thumbnailSize = new AtomSizeF(atom.Size.Width * scale, atom.Size.Height * scale);

            var renderData = _renderDataGenerator.GetRenderData(atom, scale);

            return _thumbnailGeneratorService.GenerateThumbnail(renderData, thumbnailSize, useJpegCompression);
        }

        public byte[] GenerateImage(Atom.Atom atom, float scale, bool useJpegCompression)
        {
            var renderData = _renderDataGenerator.GetRenderData(atom, scale);
            // The size comes from BoundingBox rather than Size, so the result can differ from a
            // thumbnail of the same atom.
            var size = new AtomSizeF(atom.BoundingBox.Width * scale, atom.BoundingBox.Height * scale);
            
            return _thumbnailGeneratorService.GenerateThumbnail(renderData, size, useJpegCompression);
        }
    }
}
