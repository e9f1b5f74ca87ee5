/*
 * Builds render data for an atom's background image. It asks the image for the symbol that fits
 * the atom's rect, screen scale and control state, then places the bitmap according to the wrap
 * mode. The renderer remembers the last symbol reference it drew. A new symbol, an atom the DC has
 * not rendered yet, or a change reported by the image each mark the image as changed, and only
 * then is the bitmap itself sent along.
 */
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Activities;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
    internal class AtomBackgroundImageRenderer
    {
        private SymbolReference _lastRenderedSymbolReference = null;

        public AtomBackgroundImageRenderData Draw(Atom.Atom atom, ControlState state, AtomDC dc)
        {
            var img = atom.BackgroundAtomImage;
            var rect = atom.LocalRect;

            var scaleX = atom.ScreenMatrix.Elements[0];
            var scaleY = atom.ScreenMatrix.Elements[3];

            var sym = img.GetSymbolRefForState(rect, scaleX, scaleY, state, out bool changed);

            // With no bitmap for this state there is nothing to draw, so null is returned and the
            // remembered symbol stays as it was.
            if (sym.CurBitmap == null)
            {
                return null;
            }

            changed = changed || !dc.HasBeenRendered(atom) || _lastRenderedSymbolReference != sym;

            var ri = new AtomBackgroundImageRenderData()
            {
                ImageChanged = changed,
                ImageSrc = changed ? sym.CurBitmap : null,
                WrapMode = img.ImageWrap,
                ImageScaleX = 1,
                ImageScaleY = 1,
            };

            // Don't update last rendered symbol reference on thumbnails because the shared atom rendering caches will 
            // hand thumbnails rendered shapes that were rendered from the main page.
            if (!(dc is AtomThumbnailDC))
            {
                _lastRenderedSymbolReference = sym;
            }

            switch (img.ImageWrap)
            {
                // Center: the rect has the native size and is offset by half the spare space, e.g.
                // width 100 and native width 40 at X 10 give X 40. The scale maps the bitmap back
                // to native size, e.g. an 80-pixel bitmap for native 40 gives 0.5.
                case AtomImageWrap.Center:
                    ri.Rect = new AtomRectF(
                            rect.X + (rect.Width - sym.NativeWidth) / 2,
                            rect.Y + (rect.Height - sym.NativeHeight) / 2,
                            sym.NativeWidth,
                            sym.NativeHeight);
                    ri.ImageScaleX = (float)sym.NativeWidth / sym.CurBitmap.Width;
                    ri.ImageScaleY = (float)sym.NativeHeight / sym.CurBitmap.Height;
                    break;
                // NoWrap: sized like Center but anchored at the atom rect's top-left corner.
                case AtomImageWrap.NoWrap:
                    ri.Rect = new AtomRectF(
                            rect.X,
                            rect.Y,
                            sym.NativeWidth,
                            sym.NativeHeight);
                    ri.ImageScaleX = (float)sym.NativeWidth / sym.CurBitmap.Width;
                    ri.ImageScaleY = (float)sym.NativeHeight / sym.CurBitmap.Height;
                    break;
                // Stretch and any other wrap mode: the rect is the bitmap's own size at the
                // origin, and the scale stretches it over the atom, e.g. a 50-wide bitmap in a
                // 200-wide rect gives ImageScaleX 4.
                case AtomImageWrap.Stretch:
                default:
                    ri.Rect = new AtomRectF(
                            0,
                            0,
                            sym.CurBitmap.Width,
                            sym.CurBitmap.Height
                        );
                    ri.ImageScaleX = (float)rect.Width / sym.CurBitmap.Width;
                    ri.ImageScaleY = (float)rect.Height / sym.CurBitmap.Height;
                    break;
            }

            return ri;
        }
    }
}
