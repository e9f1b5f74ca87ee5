/*
 * Stores the ellipse as the box it is inscribed in, and that box serves directly as its bounds, so
 * GetBounds after a Transform reports the transformed box.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A whole ellipse inscribed in a box; drawn as its own shape.
    /// </summary>
    public class EllipsePathPart : IPathPart
    {
        public EllipsePathPart(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public PathPathType Type => PathPathType.Ellipse;

        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public RectangleF? GetBounds() => new RectangleF(X, Y, Width, Height);

        /// <summary>
        /// Only the box goes through the matrix; the ellipse stays inscribed in whatever rectangle
        /// TransformRect returns, and X, Y, Width and Height are all replaced together.
        /// </summary>
        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            RectangleF box = matrix.TransformRect(new RectangleF(X, Y, Width, Height));
            X = box.X;
            Y = box.Y;
            Width = box.Width;
            Height = box.Height;
        }
    }
}
