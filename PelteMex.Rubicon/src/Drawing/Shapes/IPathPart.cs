/*
 * A shape path segment: a PathPathType tag, optional bounds and a matrix transform.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    public interface IPathPart
    {
        PathPathType Type { get; }

        RectangleF? GetBounds();

        void Transform(PelteMex.Core.AtomMatrix matrix);
    }
}
