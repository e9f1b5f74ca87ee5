/*
 * Holds an integer rectangle as four read-only values set once in the constructor. The Rectangle
 * constructor forwards to the four-integer one, and the two implicit operators let a Rectangle
 * stand where an AtomRect is expected and back again without a cast, copying all four values each
 * way.
 */
namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// Immutable integer rectangle handed to the display layer; converts to and from
    /// System.Drawing.Rectangle.
    /// </summary>
    public struct AtomRect
    {
        public AtomRect(System.Drawing.Rectangle rect)
            : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        public AtomRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        public static implicit operator AtomRect(System.Drawing.Rectangle rect)
        {
            return new AtomRect(rect);
        }

        public static implicit operator System.Drawing.Rectangle(AtomRect rect)
        {
            return new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
