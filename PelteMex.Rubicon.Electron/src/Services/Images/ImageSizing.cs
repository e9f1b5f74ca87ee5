using PelteMex.Atom.Render;

namespace PelteMex.Rubicon.Electron.Services.Images
{
    /// <summary>
    /// Fills in a size that is not given (zero or less) from the image's own, keeping its aspect
    /// ratio; with neither given, the image keeps its size.
    /// </summary>
    static class ImageSizing
    {
        public static void CalcNewSize(IImage image, ref int width, ref int height)
        {
            if (width <= 0 && height <= 0)
            {
                width = image.Width;
                height = image.Height;
            }
            else if (width <= 0)
            {
                width = image.Width * height / image.Height;
            }
            else if (height <= 0)
            {
                height = image.Height * width / image.Width;
            }
        }
    }
}
