namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Axis-aligned rectangle in screen units on the WPF side: top-left corner plus width and
    /// height. ToRect gives the interaction lib's own Rectangle for the engine calls.
    /// </summary>
    public struct Rectangle
    {
        public static readonly Rectangle Empty = new Rectangle();

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public Rectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public InteractionLib.Rectangle ToRect()
        {
            return new InteractionLib.Rectangle(X, Y, Width, Height);
        }

        /// <summary>
        /// True when the two rectangles share some area; touching edges do not count.
        /// </summary>
        public bool OverlapsWithRect(Rectangle other)
        {
            return X < other.X + other.Width && other.X < X + Width &&
                   Y < other.Y + other.Height && other.Y < Y + Height;
        }
    }
}
