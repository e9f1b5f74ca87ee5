using System;
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// Placement helpers for rectangles inside a bounding box.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Moves rect inside container by the justifications, then by offset; the size of rect is
        /// kept. A justification of NotSet or None keeps that axis where rect was, plus offset.
        /// </summary>
        public static void JustifyRect(Point offset, HorizontalJust hJust, VerticalJust vJust, Rectangle container, ref Rectangle rect)
        {
            int x = rect.X;
            int y = rect.Y;

            switch (hJust)
            {
                case HorizontalJust.Left:
                    x = container.Left;
                    break;
                case HorizontalJust.Center:
                    x = container.Left + (container.Width - rect.Width) / 2;
                    break;
                case HorizontalJust.Right:
                    x = container.Right - rect.Width;
                    break;
            }

            switch (vJust)
            {
                case VerticalJust.Top:
                    y = container.Top;
                    break;
                case VerticalJust.Center:
                    y = container.Top + (container.Height - rect.Height) / 2;
                    break;
                case VerticalJust.Bottom:
                    y = container.Bottom - rect.Height;
                    break;
            }

            rect.Location = new Point(x + offset.X, y + offset.Y);
        }

        /// <summary>
        /// The largest rectangle with the source's aspect ratio that fits in maxWidth by maxHeight,
        /// justified inside that box (which starts at 0,0). Without canGrow a source that already
        /// fits keeps its own size.
        /// </summary>
        public static Rectangle AspectRect(int srcWidth, int srcHeight, int maxWidth, int maxHeight,
            HorizontalJust hJust, VerticalJust vJust, bool canGrow)
        {
            int width = maxWidth;
            int height = maxHeight;

            if (srcWidth > 0 && srcHeight > 0)
            {
                if (!canGrow && srcWidth <= maxWidth && srcHeight <= maxHeight)
                {
                    width = srcWidth;
                    height = srcHeight;
                }
                else
                {
                    double scale = Math.Min((double)maxWidth / srcWidth, (double)maxHeight / srcHeight);
                    width = (int)Math.Round(srcWidth * scale);
                    height = (int)Math.Round(srcHeight * scale);
                }
            }

            Rectangle rect = new Rectangle(0, 0, width, height);
            JustifyRect(Point.Empty, hJust, vJust, new Rectangle(0, 0, maxWidth, maxHeight), ref rect);
            return rect;
        }
    }
}
