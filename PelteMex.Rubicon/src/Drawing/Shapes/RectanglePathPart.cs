/*
 * Holds one rectangle as a path part; its bounds are the rectangle itself, and Transform replaces
 * it with the matrix's mapping of it.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A whole rectangle; drawn as its own shape.
    /// </summary>
    public class RectanglePathPart : IPathPart
    {
        public RectanglePathPart(RectangleF rect)
        {
            Rect = rect;
        }

        public PathPathType Type => PathPathType.Rectange;

        public RectangleF Rect { get; private set; }

        public RectangleF? GetBounds() => Rect;

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            Rect = matrix.TransformRect(Rect);
        }
    }
}
