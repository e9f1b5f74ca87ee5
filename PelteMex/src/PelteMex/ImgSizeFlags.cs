using System;

namespace PelteMex
{
    /// <summary>
    /// How an image is sized into a width and height: stretched to exactly that size, fitted inside
    /// it, or filling it, optionally keeping its aspect ratio.
    /// </summary>
    [Flags]
    public enum ImgSizeFlags
    {
        None = 0,
        ExactSize = 1,
        Fit = 2,
        ResizeToFill = 4,
        MaintainAspectRatio = 8,
    }
}
