using System;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Where one atom lands on the paper: its scale, its size and offset there, and the paper's
    /// orientation.
    /// </summary>
    public class PrintPageSizeInfo
    {
        public string AtomId { get; set; }
        public float Scale { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public bool Landscape { get; set; }

        /// <summary>
        /// Fit scales the atom to the largest size that fits the paper and centres it; Center keeps
        /// its size and centres it; Actual keeps its size at the top left. PerPage orientation
        /// turns the paper to match the atom's longer side.
        /// </summary>
        public static PrintPageSizeInfo Create(AtomSizeInfo atom, PagePrintOptions options)
        {
            var paperLong = Math.Max(options.PaperSize.Width, options.PaperSize.Height);
            var paperShort = Math.Min(options.PaperSize.Width, options.PaperSize.Height);
            var landscape = options.Orientation == PageOrientation.Landscape ||
                (options.Orientation == PageOrientation.PerPage && atom.Width > atom.Height);
            var paperWidth = landscape ? paperLong : paperShort;
            var paperHeight = landscape ? paperShort : paperLong;

            var scale = options.Scaling == PrintPageScaling.Fit
                ? Math.Min(paperWidth / atom.Width, paperHeight / atom.Height)
                : 1f;
            var width = atom.Width * scale;
            var height = atom.Height * scale;
            var centre = options.Scaling != PrintPageScaling.Actual;

            return new PrintPageSizeInfo
            {
                AtomId = atom.AtomId,
                Scale = scale,
                Width = width,
                Height = height,
                OffsetX = centre ? (paperWidth - width) / 2 : 0,
                OffsetY = centre ? (paperHeight - height) / 2 : 0,
                Landscape = landscape
            };
        }
    }
}
