/*
 * Holds what a renderer needs to draw an atom's background image: the reference-counted image
 * source, target rectangle, wrap mode and scale, plus an ImageChanged flag that starts true.
 */
using System;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Atom.Render;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    public class AtomBackgroundImageRenderData : IDisposable
    {
        RefCountedImageProxy _imageSrc;
        public RefCountedImageProxy ImageSrc {
            get { return _imageSrc; }
            set {
                // Assigning the same proxy again is skipped so its count is not bumped twice; a
                // new value releases one reference on the old proxy and takes one on the new, and
                // null is accepted on either side.
                if (_imageSrc != value)
                {
                    _imageSrc?.RemoveRef();
                    _imageSrc = value;
                    _imageSrc?.AddRef();
                }
            }
        }

        public bool ImageChanged { get; set; } = true;
        public AtomRectF Rect { get; set; }

        public AtomImageWrap WrapMode { get; set; }

        public float ImageScaleX { get; set; }

        public float ImageScaleY { get; set; }
        
        /// <summary>
        /// Disposes the current source through its ImageProxy form; with no source set, nothing
        /// happens.
        /// </summary>
        public void Dispose()
        {
            ((ImageProxy)ImageSrc)?.Dispose();
        }
    }
}
