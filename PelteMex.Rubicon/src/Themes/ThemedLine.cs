/*
 * Draws a themed line whose pen comes from the border width, border color and border style in
 * _prop, with the color adjusted for the control state. Draw turns a rectangle into its top-left
 * to bottom-right diagonal and passes it to DrawLine. DrawLine pulls both endpoints inward along
 * each axis that differs before drawing.
 */
using System.Drawing;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using PelteMex.Core;

namespace PelteMex.Rubicon.Themes
{
    public abstract class ThemedLine : ThemeSubClass
    {
        protected ThemedLine(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
        }

        /// <summary>
        /// Because the end point is rect.Right and rect.Bottom, a horizontal or vertical rectangle
        /// edge gives a line, not just a diagonal.
        /// </summary>
        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            Point start = new Point(rect.Left, rect.Top);
            Point end = new Point(rect.Right, rect.Bottom);
            DrawLine(drawer, start, end, props, state);
        }


        public override void DrawLine(ShapeDrawer drawer, Point p1, Point p2, ThemeProp props, ControlState state)
        {
            // The line is drawn as though it were a rectangle.
            //
            // So if we're drawing a line from (0,0) to (10,10) we'll actually
            // draw it from (0,0) to (9,9).
            //
            // The thickness is derived from the border width
            int thickness = _prop.GetBorderWidth(props);
            Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), thickness, _prop.GetBorderStyle(props));

            // bh and ah always sum to the thickness; for thickness 3, bh=1 and ah=2, so X from 0
            // to 10 becomes 1 to 8.
            int bh = (int)(thickness / 2);   //integer division!
            int ah = thickness - bh;

            // Equal coordinates are left alone, so a horizontal line keeps its Y and a vertical
            // line keeps its X.
            if (p1.X != p2.X)
            {
                if (p1.X < p2.X)
                {
                    p1.X += bh;
                    p2.X -= ah;
                }
                else
                {
                    // A reversed line gets the mirrored shift, so 10 to 0 with thickness 3 becomes
                    // 8 to 1, the same span as the forward case.
                    p1.X -= ah;
                    p2.X += bh;
                }
            }

            if (p1.Y != p2.Y)
            {
                if (p1.Y < p2.Y)
                {
                    p1.Y += bh;
                    p2.Y -= ah;
                }
                else
                {
                    p1.Y -= ah;
                    p2.Y += bh;
                }
            }

            drawer.DrawLine(p1, p2, pen);
        }
    }
}
