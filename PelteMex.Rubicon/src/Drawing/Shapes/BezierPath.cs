using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A cubic Bézier curve from p1 to p4 with control points p2 and p3.
    /// </summary>
    public class BezierPath : IPathPart
    {
        public PointF p1;
        public PointF p2;
        public PointF p3;
        public PointF p4;

        public BezierPath(PointF p1, PointF p2, PointF p3, PointF p4)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
        }

        public PathPathType Type => PathPathType.Bezier;

        /// <summary>
        /// The box around all four points, which holds the curve.
        /// </summary>
        public RectangleF? GetBounds()
        {
            float left = System.Math.Min(System.Math.Min(p1.X, p2.X), System.Math.Min(p3.X, p4.X));
            float top = System.Math.Min(System.Math.Min(p1.Y, p2.Y), System.Math.Min(p3.Y, p4.Y));
            float right = System.Math.Max(System.Math.Max(p1.X, p2.X), System.Math.Max(p3.X, p4.X));
            float bottom = System.Math.Max(System.Math.Max(p1.Y, p2.Y), System.Math.Max(p3.Y, p4.Y));
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            matrix.TransformPoint(ref p1);
            matrix.TransformPoint(ref p2);
            matrix.TransformPoint(ref p3);
            matrix.TransformPoint(ref p4);
        }
    }
}
