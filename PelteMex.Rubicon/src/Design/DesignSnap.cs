using System.Drawing;

namespace PelteMex.Rubicon.Design
{
    /// <summary>
    /// Integer grid snapping for design layouts. The snap value must be non-zero or division
    /// throws.
    /// </summary>
    public static class DesignSnap
    {
        public static int SnapToGrid(int value, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            // We need to add half a snap to negative numbers so that -1 
            // snaps to -snap instead of 0
            if (value < 0)
            {
                // With snap 10, Nearest on -1 becomes -6, which yields -10 rather than 0.
                value = value - snap / 2;
            }

            switch (type)
            {
                case DesignSnapType.TopRight:
                    // Integer division truncates toward zero, so 27 with snap 10 gives 20.
                    return snap * (value / snap);
                case DesignSnapType.BottomLeft:
                    // Rounds up for non-negative values, so 21 with snap 10 gives 30 and 20 stays
                    // 20.
                    return snap * ((value + snap - 1) / snap);
                case DesignSnapType.Nearest:
                default:
                    // Adds half a snap, then rounds down, so 14 gives 10 and 15 gives 20.
                    return snap * (int)System.Math.Floor(((double)value + snap / 2d) / snap);
            }
        }

        public static void SnapToGrid(ref Point point, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            point.X = SnapToGrid(point.X, snap, type);
            point.Y = SnapToGrid(point.Y, snap, type);
        }

        public static void SnapToGrid(ref Rectangle rect, int snap, DesignSnapType type = DesignSnapType.Nearest)
        {
            rect.X = SnapToGrid(rect.X, snap, type);
            rect.Y = SnapToGrid(rect.Y, snap, type);
        }

        public static void SnapAndSizeToGrid(ref Rectangle rect, int snap)
        {
            rect.X = SnapToGrid(rect.X, snap, DesignSnapType.Nearest);
            rect.Y = SnapToGrid(rect.Y, snap, DesignSnapType.Nearest);

            rect.Width = SnapToGrid(rect.Width, snap, DesignSnapType.BottomLeft);
            rect.Height = SnapToGrid(rect.Height, snap, DesignSnapType.BottomLeft);
        }

        /// <summary>
        /// Makes sure a rectangle is expanded out to cover the boundary between two snap boundaries.
        /// </summary>
        public static void ExpandToGrid(ref Rectangle rect, int snap)
        {
            // The original edges are kept, because Right and Bottom change once X and Y move.
            var oldRect = rect;
            rect.X = SnapToGrid(rect.X, snap, DesignSnapType.TopRight);
            rect.Y = SnapToGrid(rect.Y, snap, DesignSnapType.TopRight);

            // For example X 13 and Width 10 with snap 10 becomes X 10 and Width 20, covering 13 to
            // 23.
            rect.Width = SnapToGrid(oldRect.Right, snap, DesignSnapType.BottomLeft) - rect.X;
            rect.Height = SnapToGrid(oldRect.Bottom, snap, DesignSnapType.BottomLeft) - rect.Y;
        }
    }
}
