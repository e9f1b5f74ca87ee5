/*
 * Keeps one System.Numerics Matrix3x2 and changes it in place. Translate, Scale, RotateAt and
 * Multiply each build an operation matrix and pass it to Apply, which puts it before or after the
 * current transform according to AtomMatrixOrder. The point and rectangle methods then map
 * coordinates through the accumulated matrix. Clone and Elements hand out copies, so changing
 * those leaves this matrix as it was.
 */
using System;
using System.Drawing;
using System.Numerics;

namespace PelteMex.Core
{
    /// <summary>
    /// A 3x2 affine transform of the drawing plane (points are row vectors: p' = p * M).
    /// </summary>
    public class AtomMatrix
    {
        private Matrix3x2 _m = Matrix3x2.Identity;

        /// <summary>
        /// m11, m12, m21, m22, dx, dy.
        /// </summary>
        public float[] Elements
        {
            // Builds a new array on every call, so writing into it does not change the matrix. M31
            // and M32 are the translation row.
            get { return new[] { _m.M11, _m.M12, _m.M21, _m.M22, _m.M31, _m.M32 }; }
        }

        public AtomMatrix Clone()
        {
            // Matrix3x2 is a struct, so the clone gets its own copy of the values.
            return new AtomMatrix { _m = _m };
        }

        public void Reset()
        {
            _m = Matrix3x2.Identity;
        }

        public void Multiply(AtomMatrix matrix, AtomMatrixOrder order)
        {
            Apply(matrix._m, order);
        }

        public void Translate(float offsetX, float offsetY, AtomMatrixOrder order)
        {
            Apply(Matrix3x2.CreateTranslation(offsetX, offsetY), order);
        }

        public void Scale(float scaleX, float scaleY, AtomMatrixOrder order)
        {
            Apply(Matrix3x2.CreateScale(scaleX, scaleY), order);
        }

        /// <summary>
        /// Rotates by angle degrees (clockwise on screen) about point.
        /// </summary>
        public void RotateAt(float angle, PointF point, AtomMatrixOrder order)
        {
            // Converts degrees to radians, so 90 gives π/2. The overload with a centre point turns
            // about point rather than about the origin.
            Apply(Matrix3x2.CreateRotation(angle * MathF.PI / 180f, new Vector2(point.X, point.Y)), order);
        }

        /// <summary>
        /// Leaves the matrix unchanged when it cannot be inverted.
        /// </summary>
        public void Invert()
        {
            Matrix3x2 inverted;
            // Invert fails when the determinant is zero, for example after Scale(0, 1).
            if (Matrix3x2.Invert(_m, out inverted))
                _m = inverted;
        }

        public void TransformPoint(ref PointF point)
        {
            Vector2 v = Vector2.Transform(new Vector2(point.X, point.Y), _m);
            point = new PointF(v.X, v.Y);
        }

        public void TransformPoints(PointF[] points)
        {
            for (int i = 0; i < points.Length; i++)
                TransformPoint(ref points[i]);
        }

        /// <summary>
        /// Integer points are rounded to the nearest pixel.
        /// </summary>
        public void TransformPoints(Point[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                PointF p = points[i];
                TransformPoint(ref p);
                // Point.Round takes each coordinate to the nearest integer, so 1.6 becomes 2.
                points[i] = Point.Round(p);
            }
        }

        /// <summary>
        /// The bounding rectangle of the transformed corners.
        /// </summary>
        public RectangleF TransformRect(RectangleF rect)
        {
            PointF[] pts = { new PointF(rect.Left, rect.Top), new PointF(rect.Right, rect.Top),
                             new PointF(rect.Right, rect.Bottom), new PointF(rect.Left, rect.Bottom) };
            TransformPoints(pts);
            // Taking the minimum and maximum over all four corners keeps the width and height
            // positive even when the transform flips. For example, (0,0,10,5) after Scale(-1, 1)
            // has corners at x 0 and -10, so the result is (-10,0,10,5).
            float left = pts[0].X, right = pts[0].X, top = pts[0].Y, bottom = pts[0].Y;
            foreach (PointF p in pts)
            {
                left = Math.Min(left, p.X);
                right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y);
                bottom = Math.Max(bottom, p.Y);
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        private void Apply(Matrix3x2 op, AtomMatrixOrder order)
        {
            // With row vectors, a point is multiplied by the left factor first. So Prepend runs op
            // before the current transform and Append runs it after. With Translate(5,0) and then
            // Scale(2,2) both appended, (1,0) goes to (12,0). With the scale prepended instead,
            // (1,0) goes to (2,0) and then to (7,0).
            _m = order == AtomMatrixOrder.Prepend ? op * _m : _m * op;
        }

        public override bool Equals(object obj)
        {
            return obj is AtomMatrix other && other._m == _m;
        }

        public override int GetHashCode()
        {
            return _m.GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(",", Elements);
        }
    }
}
