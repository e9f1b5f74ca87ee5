/*
 * Holds a float rectangle as four read-only values set once in the constructor, so width and
 * height keep the fractions an AtomRect would drop. The RectangleF constructor forwards to the
 * four-float one, and the implicit operators let RectangleF and Rectangle values be passed where
 * an AtomRectF is expected.
 */
namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// Immutable float rectangle handed to the display layer; converts to and from
    /// System.Drawing.RectangleF, and from System.Drawing.Rectangle.
    /// </summary>
    public struct AtomRectF
    {
        public AtomRectF(System.Drawing.RectangleF rect)
            : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        public AtomRectF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }

        public static implicit operator AtomRectF(System.Drawing.RectangleF rect)
        {
            return new AtomRectF(rect);
        }

        /// <summary>
        /// A Rectangle reaches the RectangleF constructor through System.Drawing's implicit
        /// widening, so (1, 2, 3, 4) becomes 1f, 2f, 3f, 4f.
        /// </summary>
        public static implicit operator AtomRectF(System.Drawing.Rectangle rect)
        {
            return new AtomRectF(rect);
        }

        public static implicit operator System.Drawing.RectangleF(AtomRectF rect)
        {
            return new System.Drawing.RectangleF(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
