namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Should this print job print in only portrait, only landscape, or a mixture of the 2.
    /// </summary>
    public enum PageOrientation
    {
        /// <summary>
        /// PerPage lets each page choose its own orientation.
        /// </summary>
        Portrait,
        Landscape,
        PerPage
    }
}
