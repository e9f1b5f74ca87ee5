namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Kept separate from the System.Drawing FillMode so render code does not depend on it.
    /// </summary>
    public enum FillMode
    {
        Default, // Alternate fill mode for rendering (not-shared with Graphics.FillMode)
        Winding // Winding fill mode for rendering (not-shared with Graphics.FillMode)        
    }

    /// <summary>
    /// Tag for each path part; all but Start and End match a concrete part class named in the
    /// comment beside it.
    /// </summary>
    public enum PathPathType
    {
        Start, // Standalone value, casting resides in IPathPart or not-applicable
        End, // Standalone value, casting resides in IPathPart or not-applicable
        Arc, // Value used by AtomPathArcPart
        Ellipse, // Value used by AtomPathEllipsePart
        Line, // Value used by AtomPathLinePart
        /// <summary>
        /// Spelled Rectange as declared; renaming it breaks any name-based serialization.
        /// </summary>
        Rectange, // Value used by AtomPathRectanglePart
        Bezier, // Value used by AtomPathBezierPart
        Path, // Value used by ClippingPath (atom path with embedded clip path)
        ClippingPath, // Value used by ClippingPath (actual value - path)
    }
}
