using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The outline of a freeform atom, as a list of path points.
    /// </summary>
    public class VertexArray
    {
        private List<VertexArrayItem> _items = new List<VertexArrayItem>();

        public IReadOnlyList<VertexArrayItem> Items
        {
            get { return _items; }
        }

        public void SetArray(List<VertexArrayItem> items)
        {
            _items = new List<VertexArrayItem>(items);
        }

        /// <summary>
        /// The smallest rectangle holding every point.
        /// </summary>
        public RectangleF Bounds
        {
            get
            {
                if (_items.Count == 0)
                    return RectangleF.Empty;
                return RectangleF.FromLTRB(_items.Min(i => i.X), _items.Min(i => i.Y), _items.Max(i => i.X), _items.Max(i => i.Y));
            }
        }

        /// <summary>
        /// Moves the points so that their bounds start at (0, 0).
        /// </summary>
        public void Normalize()
        {
            RectangleF bounds = Bounds;
            foreach (VertexArrayItem item in _items)
            {
                item.X -= bounds.X;
                item.Y -= bounds.Y;
            }
        }

        /// <summary>
        /// Whether point lies inside the outline (even-odd rule over the figure's edges).
        /// </summary>
        public bool Contains(PointF point)
        {
            bool inside = false;
            for (int i = 0, j = _items.Count - 1; i < _items.Count; j = i++)
            {
                VertexArrayItem a = _items[i], b = _items[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
