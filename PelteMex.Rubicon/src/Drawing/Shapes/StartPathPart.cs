using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Marks the start of a new subpath.
    /// </summary>
    public class StartPathPart : IPathPart
    {
        public PathPathType Type => PathPathType.Start;

        public RectangleF? GetBounds() => null;

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
        }
    }
}
