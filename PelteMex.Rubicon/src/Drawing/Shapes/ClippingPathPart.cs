/*
 * Wraps a whole DrawingPath as one part of another path, so its bounds, transform and path text
 * all come from the wrapped path's own parts.
 */
using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A clip outline carried inside another path; its path text joins the current subpath.
    /// </summary>
    public class ClippingPathPart : IPathPart
    {
        public ClippingPathPart(DrawingPath path)
        {
            Path = path;
        }

        public PathPathType Type => PathPathType.ClippingPath;

        public DrawingPath Path { get; }

        public RectangleF? GetBounds() => Path.GetBounds();

        /// <summary>
        /// Moves each part of the wrapped path in place, so the DrawingPath passed to the
        /// constructor changes with it.
        /// </summary>
        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            foreach (var part in Path.Parts)
            {
                part.Transform(matrix);
            }
        }

        public string DrawClippingPath(Pen pen, Brush brush)
        {
            // Keeps only the PathDrawShape results of drawing the wrapped path and joins their
            // path text in order; shapes of other kinds are dropped.
            return string.Concat(DrawingPathDrawer.Draw(Path, pen, brush).OfType<PathDrawShape>().Select(s => s.Path));
        }
    }
}
