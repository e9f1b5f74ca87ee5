/*
 * Caches each resized image by its requested width and height, wrapping it in a
 * ManualDisposeImageProxy so that callers' Dispose calls leave it alive. ManualDispose on this
 * proxy releases its own image and then every cached child.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom.Render;
using PelteMex.Core;

namespace PelteMex.AtlasCore.NetStandard.Atom.Render
{
    /// <summary>
    /// Image proxy that will cache any resized images the first time they are requested.
    /// </summary>
    public class CachingImageProxy : ManualDisposeImageProxy
    {
        private readonly Dictionary<Size, ManualDisposeImageProxy> _resizedChildren =
            new Dictionary<Size, ManualDisposeImageProxy>();

        public CachingImageProxy(IImage image) : base(image)
        {
        }

        public override void ManualDispose()
        {
            base.ManualDispose();
            foreach (var child in _resizedChildren.Values)
            {
                child.ManualDispose();
            }

            _resizedChildren.Clear();
        }

        public override IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
        {
            var key = new Size(width, height);
            // The key is the size alone, so a later request with the same width and height but
            // other flags or fill gets the first cached result.
            if (!_resizedChildren.TryGetValue(key, out var resized))
            {
                resized = new ManualDisposeImageProxy(base.ResizeImage(width, height, flags, backgroundFill));
                _resizedChildren.Add(key, resized);
            }

            return resized;
        }
    }
}
