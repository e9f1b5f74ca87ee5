namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// A page that can be printed.
    /// </summary>
    public class PrintPageInfo
    {
        public string PageId { get; set; }
        public string Name { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
