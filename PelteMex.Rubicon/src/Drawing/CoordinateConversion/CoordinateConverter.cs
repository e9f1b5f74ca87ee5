/*
 * Converts points and rectangles between an atom's local or client space, screen space and page
 * space, using the atom's and the page's ScreenMatrix. Screen-to-page conversions invert a clone
 * of the page matrix, so no shared matrix is changed. Local-to-page conversions combine the atom
 * matrix with that inverse. PageRectFToBounds also folds in the parent's LocalClientMatrix and
 * rounds the result to whole units.
 */
using System.Drawing;
using PelteMex.Atom;

using SDPoint = System.Drawing.Point;
using SDPointF = System.Drawing.PointF;
using SDRect = System.Drawing.Rectangle;
using SDRectF = System.Drawing.RectangleF;
using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing.CoordinateConversion
{
    public static class CoordinateConverter
    {
        public static SDRectF ScreenRectF(Atom.Atom atom)
        {
            // get local rect
            System.Drawing.RectangleF localRect = atom.LocalRect;
            AtomMatrix m = atom.ScreenMatrix;

            return m.TransformRect(localRect);
        }

        public static SDPointF ScreenToPageF(SDPointF point, Page page)
        {
            // Invert works in place, so the clone keeps page.ScreenMatrix itself unchanged.
            var t = page.ScreenMatrix.Clone();
            t.Invert();

            t.TransformPoint(ref point);
            return point;
        }

        /// <summary>
        /// Client coordinates are first shifted by the ClientRect origin into local space, then
        /// mapped to screen; with ClientRect at (2, 3), point (5, 5) becomes local (7, 8) before
        /// the matrix is applied.
        /// </summary>
        public static SDPointF ClientToScreenF(Atom.Atom atom, SDPointF point)
        {
            point.X += atom.ClientRect.X;
            point.Y += atom.ClientRect.Y;

            atom.ScreenMatrix.TransformPoint(ref point);

            return point;
        }

        public static SDPointF PageToScreenF(SDPointF point, Page page)
        {
            page.ScreenMatrix.TransformPoint(ref point);

            return point;
        }

        public static SDRectF ScreenToPageF(SDRectF rect, Page page)
        {
            var t = page.ScreenMatrix.Clone();
            t.Invert();

            return t.TransformRect(rect);
        }

        public static SDRectF PageToScreenF(SDRectF rect, Page page)
        {
            return page.ScreenMatrix.TransformRect(rect);
        }

        public static SDRectF ToPageRectF(Atom.Atom atom)
        {
            var page = atom.PageOf();
            if (page == null)
            {
                // Throws when PageOf finds no page; the overload that takes a page skips this
                // lookup.
                throw new System.InvalidOperationException("Cannot get the page rectangle of an atom with no page");
            }

            return ToPageRectF(atom, page);
        }

        public static SDRectF ClientToScreenF(Atom.Atom atom, SDRectF clientRect)
        {
            clientRect.X += atom.ClientRect.X;
            clientRect.Y += atom.ClientRect.Y;
            return atom.ScreenMatrix.TransformRect(clientRect);
        }

        public static SDRectF ToPageRectF(Atom.Atom atom, Page page)
        {
            return LocalToPageRectF(atom, page, atom.LocalRect);
        }

        /// <summary>
        /// Convert a rect in an atoms local coordinates to a rect in the page coordinate system
        /// </summary>
        public static SDRectF LocalToPageRectF(Atom.Atom atom, Page page, System.Drawing.RectangleF rect)
        {
            AtomMatrix mRelativeToPage = atom.ScreenMatrix.Clone();
            AtomMatrix pageMatrix = page.ScreenMatrix.Clone();
            pageMatrix.Invert();

            // Appending the inverted page matrix after the atom's own transform takes a local rect
            // to screen space and then back into page space.
            mRelativeToPage.Multiply(pageMatrix, AtomMatrixOrder.Append);

            return mRelativeToPage.TransformRect(rect);
        }

        /// <summary>
        /// Convert a rect in PAGE coordinates to Atom.Bounds coordinates, with offset {0,0} from Atom.Bounds.Location.
        /// Suitable for using with Graphics.TranslateTransform.
        /// </summary>
        /// <returns>A rect in Atom.Bounds coordinates with origin {0,0}.</returns>
        public static SDRect PageRectFToBounds(Atom.Atom atom, Page page, SDRectF pageRect)
        {
            // Renders best when using rounded results.

            AtomMatrix pageToAtom = atom.ScreenMatrix.Clone();
            AtomMatrix pageMatrix = page.ScreenMatrix.Clone();
            pageToAtom.Invert();

            // The parent's LocalClientMatrix is folded in next, so the atom's parent must be an
            // Atom; a null parent or a parent of another type makes that step throw.
            pageMatrix.Multiply(pageToAtom, AtomMatrixOrder.Prepend);

            // Shift to local space, which is the inverse of offset.
            pageMatrix.Multiply(((Atom.Atom)atom.Parent).LocalClientMatrix, AtomMatrixOrder.Prepend);

            // Rounding is per component, so (10.4, 3.6, 20.7, 7.2) becomes (10, 4, 21, 7).
            return SDRect.Round(pageMatrix.TransformRect(pageRect));
        }
    }
}
