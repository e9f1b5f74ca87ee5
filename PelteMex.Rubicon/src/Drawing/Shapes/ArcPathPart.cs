using System;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// Part of the ellipse inscribed in a box, from StartAngle through SweepAngle degrees
    /// (clockwise on screen, 0 pointing right).
    /// </summary>
    public class ArcPathPart : IPathPart
    {
        public ArcPathPart(float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            StartAngle = startAngle;
            SweepAngle = sweepAngle;
        }

        public PathPathType Type => PathPathType.Arc;

        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public float StartAngle { get; }
        public float SweepAngle { get; }

        /// <summary>
        /// The box around the arc's end points and every quarter point of the ellipse it passes.
        /// </summary>
        public RectangleF? GetBounds()
        {
            float from = Math.Min(StartAngle, StartAngle + SweepAngle);
            float to = Math.Max(StartAngle, StartAngle + SweepAngle);
            PointF first = PointAt(from);
            float left = first.X, right = first.X, top = first.Y, bottom = first.Y;
            void Add(PointF p)
            {
                left = Math.Min(left, p.X);
                right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y);
                bottom = Math.Max(bottom, p.Y);
            }

            Add(PointAt(to));
            for (float angle = (float)Math.Ceiling(from / 90) * 90; angle < to; angle += 90)
            {
                Add(PointAt(angle));
            }

            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        private PointF PointAt(float angle)
        {
            double radians = angle * Math.PI / 180;
            return new PointF(X + Width / 2f + (float)(Width / 2f * Math.Cos(radians)),
                Y + Height / 2f + (float)(Height / 2f * Math.Sin(radians)));
        }

        /// <summary>
        /// The box is moved and sized with the matrix; the angles stay, so a rotation is not
        /// carried into the arc.
        /// </summary>
        public void Transform(PelteMex.Core.AtomMatrix matrix)
        {
            RectangleF box = matrix.TransformRect(new RectangleF(X, Y, Width, Height));
            X = box.X;
            Y = box.Y;
            Width = box.Width;
            Height = box.Height;
        }
    }
}
