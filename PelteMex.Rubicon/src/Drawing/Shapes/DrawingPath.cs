using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A shape outline as an ordered list of parts; StartFigure and CloseFigure mark where a
    /// subpath begins and ends. DrawingPathDrawer turns it into SVG path text.
    /// </summary>
    public class DrawingPath
    {
        private readonly List<IPathPart> _parts = new List<IPathPart>();

        public IReadOnlyList<IPathPart> Parts => _parts;

        public void StartFigure()
        {
            _parts.Add(new StartPathPart());
        }

        public void CloseFigure()
        {
            _parts.Add(new ClosePathPart());
        }

        public void AddLine(float x1, float y1, float x2, float y2)
        {
            _parts.Add(new LinePathPart(new PointF(x1, y1), new PointF(x2, y2)));
        }

        public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
        {
            _parts.Add(new ArcPathPart(x, y, width, height, startAngle, sweepAngle));
        }

        public void AddBezier(PointF p1, PointF p2, PointF p3, PointF p4)
        {
            _parts.Add(new BezierPath(p1, p2, p3, p4));
        }

        public void AddEllipse(float x, float y, float width, float height)
        {
            _parts.Add(new EllipsePathPart(x, y, width, height));
        }

        public void AddRectangle(RectangleF rect)
        {
            _parts.Add(new RectanglePathPart(rect));
        }

        public void AddPath(DrawingPath path)
        {
            _parts.Add(new PathPart(path));
        }

        /// <summary>
        /// Union of the bounds of the parts that have any; empty for a path with none.
        /// </summary>
        public RectangleF GetBounds()
        {
            var bounds = _parts.Select(p => p.GetBounds()).Where(b => b.HasValue).Select(b => b.Value).ToList();
            return bounds.Count == 0 ? RectangleF.Empty : bounds.Aggregate(RectangleF.Union);
        }

        public static explicit operator DrawingPath(Rectangle rect)
        {
            var path = new DrawingPath();
            path.AddRectangle(rect);
            return path;
        }
    }
}
