using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Closes the current subpath back to its first point.
    /// </summary>
    public class ClosePathPart : IPathPart
    {
        public PathPathType Type => PathPathType.End;

        public RectangleF? GetBounds() => null;

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
        }
    }
}
