namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// Controls how a redraw request treats atoms already waiting to be drawn.
    /// </summary>
    public enum RedrawType
    {
        /// <summary>
        /// Updates the screen as needed, drawing any held atoms until vsync times out.
        /// </summary>
        Normal,
        /// <summary>
        /// Clears any held atoms to draw and draws the given atoms.
        /// </summary>
        Reset,
        /// <summary>
        /// Ignores pause button position and draws the entire page.
        /// </summary>
        ForceFullRedraw
    }
}
