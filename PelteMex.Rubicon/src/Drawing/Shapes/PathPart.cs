using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Another path added whole; its figures are drawn as shapes of their own.
    /// </summary>
    public class PathPart : IPathPart
    {
        public PathPart(DrawingPath path)
        {
            Path = path;
        }

        public PathPathType Type => PathPathType.Path;

        public DrawingPath Path { get; }

        public RectangleF? GetBounds() => Path.GetBounds();

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            foreach (var part in Path.Parts)
            {
                part.Transform(matrix);
            }
        }
    }
}
