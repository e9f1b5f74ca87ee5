using System;
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// class which takes care of screen related information
    /// </summary>
    public static class Screen
    {
        /// <summary>
        /// Set by the host through SetHandlers; each call throws if they were never set.
        /// </summary>
        private static Func<Rectangle> PrimaryScreenSizeHandler;
        private static Func<Rectangle> VirtualScreenSizeHandler;

        public static void SetHandlers(Func<Rectangle> primaryScreenSize, Func<Rectangle> virtualScreenSize)
        {
            PrimaryScreenSizeHandler = primaryScreenSize;
            VirtualScreenSizeHandler = virtualScreenSize;
        }

        /// <summary>
        /// Shifts the rectangle to the closest visible area on the virtual screen.
        /// </summary>
        /// <param name="rect">The screen rect</param>
        public static void ValidateScreenRect(ref Rectangle rect)
        {
            Rectangle srceenRect = VirtualScreenSizeHandler();

            // validate left and right
            if (rect.X < srceenRect.X)
            {
                rect.X = srceenRect.X;
            }
            else if (rect.Right > srceenRect.Right)
            {
                // For example, if the screen right edge is 1920 and the width is 300, X becomes
                // 1620.
                rect.X = srceenRect.Right - rect.Width;
            }

            // validate top and bottom
            if (rect.Y < srceenRect.Y)
            {
                rect.Y = srceenRect.Y;
            }
            else if (rect.Bottom > srceenRect.Bottom)
            {
                rect.Y = srceenRect.Bottom - rect.Height;
            }
        }

        public static Rectangle GetPrimaryScreenSize()
        {
            return PrimaryScreenSizeHandler();
        }
    }
}
