using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// One shape of the theme's shape list: its outline for a rectangle and border width, filled
    /// and stroked with a prop's colours.
    /// </summary>
    public class ThemeShape
    {
        readonly string _name;
        readonly Func<Rectangle, int, DrawingPath> _outline;
        readonly int _inset;

        /// <param name="inset">How far inside the rectangle, as a share of its smaller side in
        /// percent, the shape leaves room for content.</param>
        public ThemeShape(string name, Func<Rectangle, int, DrawingPath> outline, int inset)
        {
            _name = name;
            _outline = outline;
            _inset = inset;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The outline inside rect for a border of the given width; null where no area is left.
        /// </summary>
        public DrawingPath GetPath(Rectangle rect, int borderWidth)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
                return null;
            return _outline(rect, borderWidth);
        }

        public void Draw(ShapeDrawer drawer, Rectangle rect, Brush brush, Pen pen)
        {
            DrawingPath path = GetPath(rect, pen == null ? 0 : (int)pen.Width);
            if (path != null)
                drawer.DrawPath(path, pen, brush);
        }

        public void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            Brush brush;
            Pen pen;
            ThemeHelper.GetBrushAndPen(rect, props, overrideProps, state, out brush, out pen);
            Draw(drawer, rect, brush, pen);
        }

        public void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            Draw(drawer, rect, props, overrideProps, state);
        }

        /// <summary>
        /// The shape rectangle is the whole rectangle; the others leave the border and the shape's
        /// own margin out.
        /// </summary>
        public Rectangle GetRect(ThemeRect rectType, Rectangle rect, int borderWidth)
        {
            if (rectType == ThemeRect.Shape)
                return rect;
            int margin = Math.Min(rect.Width, rect.Height) * _inset / 100;
            return ThemeHelper.InsetRect(rect, borderWidth + margin);
        }

        /// <summary>
        /// Fit clips children to the shape's outline; any other mode clips them to the rectangle.
        /// </summary>
        public bool SetClientClipping(AtomDC dc, AtomMatrix transform, Size clipSize, int clipMargin,
            ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps)
        {
            Rectangle rect = new Rectangle(clipMargin, clipMargin, clipSize.Width, clipSize.Height);
            DrawingPath path = clipContent == ThemeClipContent.Fit ? GetPath(rect, 0) : null;
            if (path == null)
                return ThemeHelper.DoSetClientClipping(dc, transform, rect, props, overrideProps);
            return ThemeHelper.DoSetClientClipping(dc, transform, path, props, overrideProps);
        }
    }
}
