namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// The size of one atom (a page or an object on it) to be printed.
    /// </summary>
    public class AtomSizeInfo
    {
        public string AtomId { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
