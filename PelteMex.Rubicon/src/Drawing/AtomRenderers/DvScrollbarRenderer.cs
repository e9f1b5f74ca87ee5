using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    /// <summary>
    /// Draws a scroll bar's track and, by its style, the thumb at its value or (for a progress
    /// bar) the share of the track its value fills.
    /// </summary>
    public class DvScrollbarRenderer : AtomRendererBase<DvScrollBar>
    {
        private readonly DvScrollBar _atom;

        public DvScrollbarRenderer(DvScrollBar atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            var drawer = new ShapeDrawer();
            Rectangle track = _atom.ClientRect;
            drawer.DrawRect(track, new Pen(GetAdjustedColor(Color.Gray)), new Brush(GetAdjustedColor(Color.Gainsboro)));

            bool vertical = (_atom.Style & DvScrollBar.ScrollStyle.Vertical) != 0;
            int length = vertical ? track.Height : track.Width;
            int range = _atom.Maximum - _atom.Minimum;
            float share = range <= 0 ? 0 : (float)(_atom.Value - _atom.Minimum) / range;

            float start, size;
            if ((_atom.Style & DvScrollBar.ScrollStyle.ProgressBar) != 0)
            {
                start = 0;
                size = share * length;
            }
            else
            {
                // The thumb is as long as a page's share of the whole range, but never shorter
                // than the bar is thick.
                int thickness = vertical ? track.Width : track.Height;
                size = Math.Min(length, Math.Max(thickness, range <= 0 ? length : (float)_atom.LargeChange * length / (range + _atom.LargeChange)));
                start = share * (length - size);
            }

            RectangleF thumb = vertical
                ? new RectangleF(track.X, track.Y + start, track.Width, size)
                : new RectangleF(track.X + start, track.Y, size, track.Height);
            drawer.DrawRect(thumb, new Brush(GetAdjustedColor(Color.DimGray)));

            var renderData = new DvScrollbarRenderData();
            renderData.Shapes.AddRange(drawer.GetShapeData());
            CompleteDraw(dc, renderData);
        }
    }
}
