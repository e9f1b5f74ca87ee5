/*
 * Keeps a SmartSym atom's live bitmap at a resolution that fits the current screen scale, and
 * wraps that bitmap in an ImageDrawShape. The screen matrix scale is rounded up to whole numbers.
 * The bitmap is rebuilt when the atom reports its live image as invalid, or when the current
 * bitmap is far enough from the wanted size. A rebuild records the integer scales on the atom, and
 * marks the live image valid only for non-thumbnail renders.
 */
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using System;
using System.Drawing;
using System.Linq;

using AtomSmartSym = PelteMex.Atom.SmartSym;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Helpers
{
    public class SmartSymAtomHelper
    {
        public static ImageDrawShape GetImageDrawShape(AtomSmartSym atom, AtomDC dc)
        {
            // Computed before the rebuild below, so an image that was invalid on entry counts as
            // changed even after ConstructScaledLiveImage has rebuilt it; the bitmap is sent only
            // when changed.
            bool changed = !atom.LiveImageValid || !dc.HasBeenRendered(atom);

            ConstructScaledLiveImage(atom, dc is AtomThumbnailDC);

            // Update drawing
            if (atom?.SymbolRef?.CurBitmap != null)
            {
                var ri = new ImageDrawShape()
                {
                    ImageChanged = changed,
                    ImageSrc = changed ? atom.SymbolRef.CurBitmap : null,
                    Rect = atom.SymImageRect
                };

                return ri;
            }

            return null;
        }

        /// <summary>
        /// Decides whether an image that is still valid should be rebuilt for the given integer
        /// scale; a missing bitmap or a vector bitmap never triggers a rebuild.
        /// </summary>
        private static bool ShouldConstructNewLiveImage(AtomSmartSym atom, int scaleX, int scaleY)
        {
            if (atom.SymbolRef.CurBitmap == null)
            {
                return false;
            }

            // We don't want to regenerate the bitmaps for certain drag-cursor symbols - there's a little tweening going on that
            // might trigger a spurious regen.
            if (atom.SymbolRef.CurBitmap.IsVector)
            {
                return false;
            }

            // The wanted size is the symbol rect times the integer scale, e.g. a 40x30 rect at
            // scale 2 gives 80x60.
            var scaledImgSize = new Size(atom.SymImageRect.Width * scaleX, atom.SymImageRect.Height * scaleY);

            var liveWidth = atom.SymbolRef.CurBitmap.Width;
            var liveHeight = atom.SymbolRef.CurBitmap.Height;
            var nativeWidth = atom.SymbolRef.NativeWidth;
            var nativeHeight = atom.SymbolRef.NativeHeight;

            // It's a waste to regen if the live image is basically the desired size, but rounding...
            if (Math.Abs(scaledImgSize.Width - liveWidth) < 5 ||
                Math.Abs(scaledImgSize.Height - liveHeight) < 5)
            {
                // One dimension within 5 pixels of the wanted size is enough to keep the image.
                // For example, a live 78x40 image against a wanted 80x60 is kept, because the
                // widths differ by only 2.
                return false;
            }

            // It's a waste to regen if the live image is at native resolution...
            if (liveWidth == nativeWidth &&
                liveHeight == nativeHeight &&
                scaledImgSize.Width >= nativeWidth &&
                scaledImgSize.Height >= nativeHeight)
            {
                // For example, a symbol with native size 64x64 that is live at 64x64, with a
                // wanted size of 128x128, is kept as it is.
                return false;
            }

            return true;
        }

        private static void ConstructLiveImage(AtomSmartSym atom, int scaleX, int scaleY, bool isThumbnail)
        {
            Rectangle symImgRect = atom.SymImageRect;

            int width;
            int height;
            // Without upscaling support, the size is capped at the symbol's native size, e.g. a
            // wanted 80x60 with native 64x64 gives 64x60. A native size of 0 or less leaves that
            // dimension uncapped.
            if (ImageFactory.SupportsImageUpscaling)
            {
                width = symImgRect.Width * scaleX;
                height = symImgRect.Height * scaleY;
            }
            else
            {
                width = Math.Min(symImgRect.Width * scaleX, atom.SymbolRef.NativeWidth > 0 ? atom.SymbolRef.NativeWidth : int.MaxValue);
                height = Math.Min(symImgRect.Height * scaleY, atom.SymbolRef.NativeHeight > 0 ? atom.SymbolRef.NativeHeight : int.MaxValue);
            }
            
            atom.SymbolRef.InitBitmap(width, height, ImgSizeFlags.ExactSize, null);
            // Thumbnail builds don't mark the live image valid, so an image that was invalid stays
            // invalid and the next render rebuilds it.
            if (!isThumbnail)
            {
                atom.SetLiveImageValid();
            }

            atom.LiveImageScaleX = scaleX;
            atom.LiveImageScaleY = scaleY;
        }

        private static void ConstructScaledLiveImage(AtomSmartSym atom, bool isThumbnail)
        {
            GetOptimalImageScale(atom, out int scaleX, out int scaleY, true);

            if (!atom.LiveImageValid || ShouldConstructNewLiveImage(atom, scaleX, scaleY))
            {
                ConstructLiveImage(atom, scaleX, scaleY, isThumbnail);
            }
        }

        private static void GetOptimalImageScale(AtomSmartSym atom, out int scaleX, out int scaleY, bool roundUp)
        {
            GetOptimalImageScale(atom.ScreenMatrix.Elements[0],
                atom.ScreenMatrix.Elements[3], out scaleX, out scaleY, roundUp);
        }

        /// <summary>
        /// With roundUp, the scales are rounded up, e.g. 1.2 and 2.0 become 2 and 2. Otherwise they
        /// are rounded down with a minimum of 1, e.g. 0.5 becomes 1 and 2.7 becomes 2.
        /// </summary>
        private static void GetOptimalImageScale(float scaleX, float scaleY,
            out int newScaleX, out int newScaleY, bool roundUp)
        {
            // Bitmaps eat a ton of memory. We're going to get the higher resolution image IF the  
            // user has doubled the view zoom.
            decimal tmpScaleX;
            decimal tmpScaleY;

            if (roundUp)
            {
                tmpScaleX = Math.Ceiling(Convert.ToDecimal(scaleX));
                tmpScaleY = Math.Ceiling(Convert.ToDecimal(scaleY));
            }
            else
            {
                tmpScaleX = Math.Floor(Convert.ToDecimal(scaleX));
                tmpScaleY = Math.Floor(Convert.ToDecimal(scaleY));
                if (tmpScaleX < 1)
                {
                    tmpScaleX = 1;
                }

                if (tmpScaleY < 1)
                {
                    tmpScaleY = 1;
                }
            }

            newScaleX = Convert.ToInt32(tmpScaleX);
            newScaleY = Convert.ToInt32(tmpScaleY);
        }
    }
}
