using System;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    public class ThemeHelper
    {
        public enum RoundRectLocation
        {
            All,
            Top,
            Bottom,
            Left,
            Right,
        }

        public static Brush CreateBrush(Rectangle rect, ThemeGradient grad, Color color1, Color color2)
        {
            // A gradient needs an area to span, so an empty or negative rectangle gives no brush
            // and callers must accept null.
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
            Brush brush = new Brush();
            brush.Gradient = grad;
            brush.Color = color1;
            brush.GradientColor = color2;
            brush.Rect = rect;
            
            return brush;
        }

        /// <summary>
        /// Gets the screen Brush and Pen for drawing a themed shape.
        /// </summary>
        /// <param name="rect">The rectangle to draw on.</param>
        /// <param name="props">Theme properties.</param>
        /// <param name="overrideProps">Properties that override the theme properties.</param>
        /// <param name="state">Control state.</param>
        /// <param name="brush">The area inside the rectangle.</param>
        /// <param name="pen">The border area of rectangle. Will have its width set by the border width in props.</param>
        public static void GetBrushAndPen(Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state,
            out Brush brush, out Pen pen)
        {
            brush = null;
            pen = null;

            // Without props a black pen and a default brush are returned so callers always get
            // non-null objects.
            if (props == null)
            {
                pen = new Pen(Color.Black);
                brush = new Brush();
                return;
            }
            
            Color bg = props.GetBgColor(overrideProps);
            bg = IThemeHelper.StateColor(bg, state);

            // The border width.
            int bw = props.GetBorderWidth(overrideProps);

            // Get the border's color.
            Color bc = props.GetBorderColor(overrideProps);
            bc = IThemeHelper.StateColor(bc, state);
            // A transparent or zero-width border still gets a 1-pixel transparent pen, so the pen
            // is never null past this point.
            if (bc != Color.Transparent && bw > 0)
            {
                pen = new Pen(bc, bw, props.GetBorderStyle(overrideProps));
            }
            else
            {
                pen = new Pen(Color.Transparent, 1);
            }

            ThemeGradient g = props.GetBgGradient(overrideProps);
            // The brush stays null when the background is transparent and has no gradient, and a
            // gradient on an empty rectangle also gives null.
            if (g != ThemeGradient.None)
            {
                brush = CreateBrush(rect, g, bg, props.GetBgGradientColor(overrideProps));
            }
            else if (bg != Color.Transparent)
            {
                brush = new Brush(bg);
            }
        }

        /// <summary>
        /// Gets the screen Brush for drawing a themed shape.
        /// </summary>
        /// <param name="rect">The rectangle to draw on.</param>
        /// <param name="props">Theme properties.</param>
        /// <param name="overrideProps">Properties that override the theme properties.</param>
        /// <param name="state">Control state.</param>
        /// <param name="brush">The area inside the rectangle.</param>
        public static void GetBrush(Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state, out Brush brush)
        {
            brush = null;

            // With no props this falls back to a plain white brush.
            if (props == null)
            {
                brush = new Brush(Color.White);
                return;
            }
            
            Color bg = props.GetBgColor(overrideProps);
            bg = IThemeHelper.StateColor(bg, state);

            ThemeGradient g = props.GetBgGradient(overrideProps);
            if (g != ThemeGradient.None)
            {
                brush = CreateBrush(rect, g, bg, props.GetBgGradientColor(overrideProps));
            }
            else if (bg != Color.Transparent)
            {
                brush = new Brush(bg);
            }

        }
        
        public static void DrawBorder(ShapeDrawer drawer, Rectangle rect, Pen pen)
        {
            if (pen == null)
                return;
            int borderWidth = (int)pen.Width;

            // our inset calcs
            int insideInset = (int)(borderWidth / 2);
            int outsideInset = borderWidth;
            // For even widths one extra pixel comes off the size; width 2 gives an inside inset of
            // 1 and an outside inset of 3, width 3 gives 1 and 3.
            if (borderWidth % 2 == 0)
                outsideInset++;

            // the border starting X/Y
            int x = rect.X + insideInset;
            int y = rect.Y + insideInset;

            // the height/width of the border
            int w = rect.Width - outsideInset;
            int h = rect.Height - outsideInset;

            drawer.DrawRect(new AtomRectF(x, y, w, h), pen);

        }

        public static void DrawBorder(ShapeDrawer drawer, DrawingPath path, Pen pen)
        {
            drawer.DrawPath(path, pen);
        }

        public static void DrawInterleaveBorder(ShapeDrawer drawer, Rectangle rect, int borderWidth, Color primary, Color secondary)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            Rectangle path = new Rectangle(x, y, w, h);

            DrawInterleaveBorder(drawer, (DrawingPath)path, borderWidth, primary, secondary);
        }

        public static void DrawInterleaveBorder(ShapeDrawer drawer, DrawingPath path, int borderWidth, Color primary, Color secondary)
        {
            // valid theme line styles: Solid=0, Dash=1, Dot=2
            DrawBorder(drawer, path, new Pen(primary));
            DrawBorder(drawer, path, new Pen(secondary, 1, ThemeLineStyle.Dot));
        }

        /// <summary>
        /// Draw a simple rectangle or oval shape on an object with drawing primitives
        /// from a set of shape properties. This can be used to draw things like default
        /// button or list background shapes.
        /// </summary>
        public static void DrawShape(ShapeDrawer drawer, Rectangle rect, Color bgColor, Color borderColor, int borderWidth, ThemeLineStyle borderStyle)
        {
            Pen borderPen = new Pen(borderColor, borderWidth, borderStyle);
            DrawShape(drawer, rect, new Brush(bgColor), borderPen);
        }

        public static void DrawShape(ShapeDrawer drawer, Rectangle rect, int borderRadius, Brush bgBrush, Pen borderPen)
        {
            DrawShape(drawer, rect, RoundRectLocation.All, borderRadius, bgBrush, borderPen);
        }

        public static void DrawShape(ShapeDrawer drawer, Rectangle rect, RoundRectLocation whichRadius, int borderRadius, Brush bgBrush, Pen borderPen)
        {
            // avoid GDI exceptions here if the width or height is 0 or negative
            if (borderRadius > (int)(rect.Width / 2))
                borderRadius = (int)(rect.Width / 2);
            if (borderRadius > (int)(rect.Height / 2))
                borderRadius = (int)(rect.Height / 2);

            if (borderRadius > 0)
            {
                // RoundRect caps the radius again at a third of the smaller side, so the final
                // radius can be smaller than the one checked here.
                DrawingPath path = RoundRect(rect, whichRadius, borderRadius, (int)borderPen.Width);
                DrawShape(drawer, path, bgBrush, borderPen);
            }
            else
            {
                DrawShape(drawer, (DrawingPath)rect, bgBrush, borderPen);
            }
        }

        public static void DrawShape(ShapeDrawer drawer, Rectangle rect, Brush bgBrush, Pen borderPen)
        {
            if (bgBrush != null)
            {
                drawer.DrawRect(rect, bgBrush);
            }
            // The border is skipped for a missing, zero-width or transparent pen, while the fill
            // is still drawn.
            if (borderPen != null && borderPen.Width > 0 && borderPen.Color != System.Drawing.Color.Transparent)
            {
                DrawBorder(drawer, rect, borderPen);
            }
        }

        public static void DrawShape(ShapeDrawer drawer, DrawingPath path, Brush bgBrush, Pen borderPen)
        {
            drawer.DrawPath(path, borderPen, bgBrush);
        }

        /// <summary>
        /// Draws the rect using theme settings from the props, or if the params are null, arbitrary defaults
        /// </summary>
        public static void DrawThemeShape(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            DrawThemeShape(drawer, rect, props, overrideProps, state, false);
        }

        /// <summary>
        /// Draws the rect using theme settings from the props, or if the params are null, arbitrary defaults
        /// </summary>
        public static void DrawThemeShapePreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            DrawThemeShape(drawer, rect, props, overrideProps, state, true);
        }

        private static void DrawThemeShape(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state, bool preview)
        {
            if (props == null)
            {
                return;
            }

            ShapeType shape = props.GetShape(overrideProps);
            ThemeShape shapeInfo = null;
            // A shape defined in the theme takes over all drawing; the generic rectangle below is
            // used only when the theme has no entry for it.
            if (props.Theme != null)
            {
                shapeInfo = ((Theme)props.Theme).Shapes[shape];
            }

            if (shapeInfo != null)
            {
                if (preview)
                {
                    shapeInfo.DrawPreview(drawer, rect, props, overrideProps, state);
                }
                else
                {
                    shapeInfo.Draw(drawer, rect, props, overrideProps, state);
                }
                return;
            }

            Color bg = props.GetBgColor(overrideProps);
            bg = IThemeHelper.StateColor(bg, state);
            int bw = props.GetBorderWidth(overrideProps);
            
            Pen borderPen = new Pen(IThemeHelper.StateColor(props.GetBorderColor(overrideProps), state), bw, props.GetBorderStyle(overrideProps));

            Brush brushInner = null;

            ThemeGradient g = props.GetBgGradient(overrideProps);
            if (g != ThemeGradient.None)
            {
                brushInner = CreateBrush(rect, g, bg, props.GetBgGradientColor(overrideProps));
            }
            else
            {
                // Unlike GetBrushAndPen, a transparent background still gets a solid brush here.
                brushInner = new Brush(bg);
            }

            DrawShape(drawer, rect, brushInner, borderPen);
        }

        /// <summary>
        /// Draws the rect using theme settings from the props, or if the params are null, arbitrary defaults
        /// </summary>
        public static void DrawThemeShape(ShapeDrawer drawer, DrawingPath path, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            if (props == null)
            {
                return;
            }

            Color bg = props.GetBgColor(overrideProps);
            bg = IThemeHelper.StateColor(bg, state);
            int bw = props.GetBorderWidth(overrideProps);
            Pen borderPen = new Pen(IThemeHelper.StateColor(props.GetBorderColor(overrideProps), state), bw, props.GetBorderStyle(overrideProps));
            Brush brushInner = null;

            ThemeGradient g = props.GetBgGradient(overrideProps);
            if (g != ThemeGradient.None)
            {
                // The gradient spans the path's bounds, rounded to whole pixels.
                brushInner = CreateBrush(System.Drawing.Rectangle.Round(path.GetBounds()), g, bg, props.GetBgGradientColor(overrideProps));
            }
            else
            {
                brushInner = new Brush(bg);
            }

            DrawShape(drawer, path, brushInner, borderPen);
        }

        /// <summary>
        /// Draw themed text. X and Y values in the destination rectangle are minimum values and pad to the right. Width and height are ignored.
        /// </summary>
        public static void DrawThemeText(ShapeDrawer drawer, string text, Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state)
        {
            if (props == null)
            {
                return;
            }

            Color fc = props.GetFontColor(overrideProps);
            fc = IThemeHelper.StateColor(fc, state);
            int fontSize = props.GetFontSize(overrideProps);
            string fontFamily = props.GetFontFamily(overrideProps);
            AtomFontStyle fontStyle = props.GetFontStyle(overrideProps);
            drawer.DrawText(text, new AtomFont(fontFamily, fontSize, fontStyle), rect, fc);
        }

        /// <summary>
        /// Gets the inset rectangle relative to the canvas for the supplied child rect type.
        /// </summary>
        public static Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props, ThemeProp overrideProps)
        {
            if (props == null)
            {
                return rect;
            }

            ShapeType shape = props.GetShape(overrideProps);
            ThemeShape shapeInfo = null;
            if (props.Theme != null)
            {
                shapeInfo = ((Theme)props.Theme).Shapes[shape];
            }

            int bw = props.GetBorderWidth(overrideProps);
            // A theme shape decides its own inset; otherwise the border width is taken off every
            // side.
            if (shapeInfo != null)
            {
                return shapeInfo.GetRect(rectType, rect, bw);
            }

            return new Rectangle(rect.X + bw, rect.Y + bw, rect.Width - 2 * bw, rect.Height - 2 * bw);

        }

        public static bool SetClientClipping(AtomDC dc, AtomMatrix transform, System.Drawing.Size clipSize, int clipMargin, ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps)
        {
            if (props == null)
            {
                return false;
            }

            ShapeType shape = props.GetShape(overrideProps);
            ThemeShape shapeInfo = null;
            if (props.Theme != null)
            {
                shapeInfo = ((Theme)props.Theme).Shapes[shape];
            }

            // Without a theme shape the clip is a rectangle of clipSize offset by clipMargin on
            // both axes.
            if (shapeInfo == null)
            {
                return dc.SetClientSpace(transform, new Rectangle(clipMargin, clipMargin, clipSize.Width, clipSize.Height));
            }
            else
            {
                return shapeInfo.SetClientClipping(dc, transform, clipSize, clipMargin, clipContent, props, overrideProps);
            }

        }

        public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform, System.Drawing.Size clipSize, ThemeProp props, ThemeProp overrideProps)
        {
            Rectangle r = new Rectangle(0, 0, clipSize.Width, clipSize.Height);
            return dc.SetClientSpace(transform, r);
        }

        public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform, DrawingPath path, ThemeProp props, ThemeProp overrideProps)
        {
            // Ceiling rounds outwards so a fractional path bound is not clipped off.
            Rectangle r = Rectangle.Ceiling(path.GetBounds());
            return dc.SetClientSpace(transform, r);
        }

        public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform, Rectangle rect, ThemeProp props, ThemeProp overrideProps)
        {
            return dc.SetClientSpace(transform, rect);
        }

        public static Rectangle InsetRect(Rectangle rect, int nOfsVal)
        {
            //Insets the coordinates of a rectangle by the specified values.
            if (nOfsVal == 0)
            {
                return rect;
            }
            // Negative values grow the rectangle instead, and a large inset can give a negative
            // width or height.
            return new Rectangle(rect.X + nOfsVal, rect.Y + nOfsVal, rect.Width - 2 * nOfsVal, rect.Height - 2 * nOfsVal);
        }

        public static Rectangle InsetRect(Rectangle rect, Size sz)
        {
            //Insets the coordinates of a rectangle by the specified values.
            return new Rectangle(rect.X + sz.Width, rect.Y + sz.Height, rect.Width - 2 * sz.Width, rect.Height - 2 * sz.Height);
        }

        public static Rectangle InsetRect(Rectangle rect, int left, int right, int top, int bottom)
        {
            //Insets the coordinates of a rectangle by the specified values.
            return new Rectangle(rect.X + left, rect.Y + top, rect.Width - (left + right), rect.Height - (top + bottom));
        }

        public static void DrawUnknownShape(ShapeDrawer drawer, Rectangle rect)
        {
            drawer.DrawRect(rect, new Pen(Color.Black), new Brush(Color.White));
            // The cross is inset by one pixel from each edge so it lies inside the black outline.
            drawer.DrawLine(new Point(rect.X + 1, rect.Y + 1), new Point(rect.Right - 2, rect.Bottom - 2), System.Drawing.Color.Red);
            drawer.DrawLine(new Point(rect.Right - 2, rect.Y + 1), new Point(rect.X + 1, rect.Bottom - 2), System.Drawing.Color.Red);
        }


        public static void DrawDefaultText(ShapeDrawer drawer, Rectangle rect, string text)
        {
            drawer.DrawText(text, rect, Color.Black);
        }

        public static DrawingPath TabShape(Rectangle rect, int radius, int borderWidth)
        {
            // ok, we're gonna need to guarantee here that the radius is not too big
            // so just run it through the same checks as in RoundRect
            int maxRadius = Math.Min(rect.Width / 3, rect.Height / 3);
            if (maxRadius < 1) maxRadius = 1;
            if (radius > maxRadius)
                radius = maxRadius;
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);

            // body: left side, round corners, right side
            DrawingPath ptBody = new DrawingPath();
            int diameter = (int)(radius * 2);
            // The tab has no bottom edge; the path runs up the left side, over both top corners
            // and down the right side, and is left open.
            ptBody.AddLine(x, y + h, x, y + diameter);
            ptBody.AddArc(x, y, diameter, diameter, 180, 90);
            ptBody.AddArc(x + w - diameter, y, diameter, diameter, 270, 90);
            ptBody.AddLine(x + w, y + diameter, x + w, y + h);

            return ptBody;
        }

        public static DrawingPath RoundRect(Rectangle rect, int radius, int borderWidth)
        {
            return RoundRect(rect, RoundRectLocation.All, radius, borderWidth);
        }

        public static DrawingPath PathRect(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
        {
            DrawingPath ptBody = new DrawingPath();
            ptBody.StartFigure();

            // The where and radius arguments are not used; this always traces all four straight
            // edges.
            ptBody.AddLine(rect.X, rect.Y, rect.X + rect.Width, rect.Y);
            ptBody.AddLine(rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
            ptBody.AddLine(rect.X + rect.Width, rect.Y + rect.Height, rect.X, rect.Y + rect.Height);
            ptBody.AddLine(rect.X, rect.Y + rect.Height, rect.X, rect.Y);

            return ptBody;
        }

        /// <summary>
        /// Gets the rounded rectangle, which is inset on all sides by the border width.
        /// </summary>
        /// <param name="rect">The rectangle to use.</param>
        /// <param name="where">Where the rounded corners are.</param>
        /// <param name="radius">The desired radius of the rounded corners.</param>
        /// <param name="borderWidth">The width of the border.</param>
        public static DrawingPath RoundRect(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
        {
            // ok, we're gonna need to guarantee here that the radius is not too big
            int maxRadius = Math.Min(rect.Width / 3, rect.Height / 3);
            if (maxRadius < 1) maxRadius = 1;
            if (radius > maxRadius)
                radius = maxRadius;
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);

            DrawingPath ptBody = new DrawingPath();
            ptBody.StartFigure();
            int diameter = (int)(radius * 2);

            if (where == RoundRectLocation.All)
            {
                // The arcs go clockwise from the top-left, and the path fills in the straight
                // edges between them.
                ptBody.AddArc(x, y, diameter, diameter, 180, 90);
                ptBody.AddArc(x + w - diameter, y, diameter, diameter, 270, 90);
                ptBody.AddArc(x + w - diameter, y + h - diameter, diameter, diameter, 0, 90);
                ptBody.AddArc(x, y + h - diameter, diameter, diameter, 90, 90);
            }
            else if (where == RoundRectLocation.Top)
            {
                ptBody.AddArc(x, y, diameter, diameter, 180, 90);              // top left corner
                ptBody.AddArc(x + w - diameter, y, diameter, diameter, 270, 90);   // top right corner
                // Each case lists its segments in order around the outline so CloseFigure joins
                // the last point to the first without crossing.
                ptBody.AddLine(x + w, y + h, x, y + h);                        // bottom
                ptBody.AddLine(x, y + h, x, y + diameter);                     // left side
            }
            else if (where == RoundRectLocation.Bottom)
            {
                ptBody.AddLine(x, y + h - diameter, x, y);                     // left side
                ptBody.AddLine(x, y, x + w, y);                                // top
                ptBody.AddArc(x + w - diameter, y + h - diameter, diameter, diameter, 0, 90);   // bottom right corner
                ptBody.AddArc(x, y + h - diameter, diameter, diameter, 90, 90);                 // bottom left corner
            }
            else if (where == RoundRectLocation.Left)
            {
                ptBody.AddArc(x, y + h - diameter, diameter, diameter, 90, 90);                 // bottom left corner
                ptBody.AddArc(x, y, diameter, diameter, 180, 90);                               // top left corner
                ptBody.AddLine(x + w, y, x + w, y + h);                        // right side
                ptBody.AddLine(x + w, y + h, x + diameter, y + h);             // bottom
            }
            else if (where == RoundRectLocation.Right)
            {
                ptBody.AddArc(x + w - diameter, y, diameter, diameter, 270, 90);   // top right corner
                ptBody.AddArc(x + w - diameter, y + h - diameter, diameter, diameter, 0, 90);   // bottom right corner
                ptBody.AddLine(x, y + h, x, y);                                // left side
                ptBody.AddLine(x, y, x + w - diameter, y);                     // top
            }

            ptBody.CloseFigure();
            return ptBody;
        }

        public static DrawingPath RectHighlight(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
        {
            // ok, we're gonna need to guarantee here that the radius is not too big
            // so just run it through the same checks as in RoundRect
            int maxRadius = Math.Min(rect.Width / 3, rect.Height / 3);
            if (maxRadius < 1) maxRadius = 1;
            if (radius > maxRadius)
                radius = maxRadius;
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);

            DrawingPath ptBody = new DrawingPath();
            int diameter = (int)(radius * 2);

            // Only the left and top edges are traced, with a rounded top-left corner for All and
            // Top and square corners for the other locations.
            if (where == RoundRectLocation.All || where == RoundRectLocation.Top)
            {
                ptBody.AddLine(x, y + h, x, y + diameter);                   // left side
                ptBody.AddArc(x, y, diameter, diameter, 180, 90);            // top left corner
                ptBody.AddLine(x + diameter, y, x + w, y);                   // top
            }
            else
            {
                ptBody.AddLine(x, y + h, x, y);
                ptBody.AddLine(x, y, x + w, y);
            }

            return ptBody;
        }

        public static DrawingPath Capsule(Rectangle rect, int borderWidth)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            // A border that leaves no inner area gives a null path, which callers must check.
            if (w <= 0 || h <= 0)
            {
                return null;
            }
            // The ends are semicircles as wide as the shorter side; for a 40x20 area the diameter
            // is 20.
            int diameter = w > h ? h : w;
            DrawingPath ptBody = new DrawingPath();
            ptBody.StartFigure();
            // The orientation follows the outer rect, while the arcs use the inset sizes.
            if (rect.Width > rect.Height)
            {
                // For a wide capsule, half-circles on the left and right; CloseFigure adds the
                // straight top and bottom edges.
                ptBody.AddArc(x, y, diameter, diameter, 90, 180);
                ptBody.AddArc(x + w - diameter, y, diameter, diameter, 270, 180);
            }
            else
            {
                // For a tall or square capsule, half-circles on the top and bottom, joined by
                // straight sides.
                ptBody.AddArc(x, y, diameter, diameter, 180, 180);
                ptBody.AddArc(x, y + h - diameter, diameter, diameter, 0, 180);
            }
            ptBody.CloseFigure();

            return ptBody;
        }
    }
}
