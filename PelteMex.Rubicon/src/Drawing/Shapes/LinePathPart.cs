/*
 * Keeps a straight segment as its two end points; both the bounds and the transform work on those
 * two points alone.
 */
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    public class LinePathPart : IPathPart
    {
        public LinePathPart(PointF start, PointF end)
        {
            Start = start;
            End = end;
        }

        public PathPathType Type => PathPathType.Line;

        public PointF Start { get; private set; }
        public PointF End { get; private set; }

        public RectangleF? GetBounds()
        {
            // Orders each coordinate pair so the box is valid whichever way the line runs, e.g.
            // (5, 1) to (2, 4) gives left 2, top 1, right 5, bottom 4.
            return RectangleF.FromLTRB(System.Math.Min(Start.X, End.X), System.Math.Min(Start.Y, End.Y),
                System.Math.Max(Start.X, End.X), System.Math.Max(Start.Y, End.Y));
        }

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            // Copied to locals because TransformPoint takes its point by ref, which an
            // auto-property cannot be passed as.
            var start = Start;
            var end = End;
            matrix.TransformPoint(ref start);
            matrix.TransformPoint(ref end);
            Start = start;
            End = end;
        }
    }
}
