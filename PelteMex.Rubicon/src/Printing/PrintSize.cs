namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// A paper size, in the same units as the page atoms.
    /// </summary>
    public class PrintSize
    {
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
