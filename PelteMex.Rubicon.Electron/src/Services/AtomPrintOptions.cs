using PelteMex.Rubicon.Printing;

namespace PelteMex.Rubicon.Electron.Services
{
    /// <summary>
    /// The options handed to the front end's print callback; the member names are the ones JavaScript reads.
    /// </summary>
    public class AtomPrintOptions
    {
        public string title { get; set; }
        public object printManager { get; set; }
        public PrintPageScaling printPageScaling { get; set; }
        public PageOrientation orientation { get; set; }
        public bool hasFixedContentSizes { get; set; }
    }
}
