namespace PelteMex.Rubicon.Symbols
{
    /// <summary>
    /// Defines the color scheme for displayed symbols
    /// </summary>
    public enum SymbolColorScheme
    {
        /// <summary>
        /// Explicit values, since they may be stored; keep them fixed.
        /// </summary>
        Color = 0,          // Color scheme
        BlackAndWhite = 1   // Black and white scheme
    }
}
