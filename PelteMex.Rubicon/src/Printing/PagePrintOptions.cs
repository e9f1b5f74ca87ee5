namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// How pages go onto paper: the paper size, the scaling and the orientation.
    /// </summary>
    public class PagePrintOptions
    {
        public PrintSize PaperSize { get; set; }
        public PrintPageScaling Scaling { get; set; }
        public PageOrientation Orientation { get; set; }
    }
}
