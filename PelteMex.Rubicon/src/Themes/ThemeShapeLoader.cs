/*
 * Builds the theme's list of outline shapes, one entry per ShapeType number from 0 to the highest.
 * Each entry pairs the type's name with an outline delegate and an inset, which LoadShapes gets
 * from Outline and Inset. Each delegate builds a DrawingPath at draw time from the rectangle and
 * border width it is given. Most of them scale share coordinates into the area that
 * AdjustBorderRect leaves inside the border, and several size their corners or margins from Side.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Fills the theme's shape list: one shape per ShapeType number, in order, so the list is
    /// indexed by the shape type.
    /// </summary>
    public static class ThemeShapeLoader
    {
        /// <summary>
        /// The shapes are appended, not replaced, so the list is indexed by type only when it
        /// starts empty.
        /// </summary>
        public static void LoadShapes(System.Collections.Generic.List<ThemeShape> shapes)
        {
            // count is the highest enum value plus one, not the number of names. A gap in the
            // numbers still gets an entry, named by its number, with the default square outline
            // and an inset of 5. Negative values leave count unchanged.
            int count = 0;
            foreach (ShapeType type in Enum.GetValues(typeof(ShapeType)))
                count = Math.Max(count, (int)type + 1);

            for (int i = 0; i < count; i++)
            {
                ShapeType type = (ShapeType)i;
                shapes.Add(new ThemeShape(type.ToString(), Outline(type), Inset(type)));
            }
        }

        /// <summary>
        /// Types with no case, such as the RoundedRect and arrow shapes, take the default of 5.
        /// </summary>
        static int Inset(ShapeType type)
        {
            switch (type)
            {
                case ShapeType.Rectangle:
                case ShapeType.RoundedPixels2:
                case ShapeType.RoundedPixels4:
                    return 0;
                case ShapeType.Circle:
                case ShapeType.Hexagon:
                case ShapeType.Octagon:
                case ShapeType.Frame1:
                case ShapeType.Frame2:
                case ShapeType.Frame3:
                    return 15;
                case ShapeType.Triangle:
                case ShapeType.Explosion:
                case ShapeType.Cloud:
                    return 25;
                default:
                    return 5;
            }
        }

        /// <summary>
        /// Each case returns a delegate rather than a path, so the path fits whatever rectangle and
        /// border width are passed when drawing. The RoundedRect cases take their corner argument
        /// as a share of the smaller side, using integer division. For a 60 by 40 rectangle,
        /// RoundedRect1 gets 40/10 = 4 and RoundedRect4 gets 40/3 = 13. The RoundedPixels cases use
        /// fixed values.
        /// </summary>
        static Func<Rectangle, int, DrawingPath> Outline(ShapeType type)
        {
            switch (type)
            {
                case ShapeType.RoundedRect1: return (r, bw) => ThemeHelper.RoundRect(r, Side(r) / 10, bw);
                case ShapeType.RoundedRect2: return (r, bw) => ThemeHelper.RoundRect(r, Side(r) / 6, bw);
                case ShapeType.RoundedRect3: return (r, bw) => ThemeHelper.RoundRect(r, Side(r) / 4, bw);
                case ShapeType.RoundedRect4: return (r, bw) => ThemeHelper.RoundRect(r, Side(r) / 3, bw);
                case ShapeType.RoundedPixels2: return (r, bw) => ThemeHelper.RoundRect(r, 2, bw);
                case ShapeType.RoundedPixels4: return (r, bw) => ThemeHelper.RoundRect(r, 4, bw);
                case ShapeType.RoundedPixels15: return (r, bw) => ThemeHelper.RoundRect(r, 15, bw);
                case ShapeType.Capsule: return (r, bw) => ThemeHelper.Capsule(r, bw);
                case ShapeType.Circle: return Ellipse;
                case ShapeType.RectangleChiseledEdge: return (r, bw) => Polygon(r, bw, 0.1f, 0, 0.9f, 0, 1, 0.1f, 1, 0.9f, 0.9f, 1, 0.1f, 1, 0, 0.9f, 0, 0.1f);
                case ShapeType.Folder: return (r, bw) => Polygon(r, bw, 0, 0, 0.4f, 0, 0.5f, 0.15f, 1, 0.15f, 1, 1, 0, 1);
                case ShapeType.Folder2: return (r, bw) => Polygon(r, bw, 0, 0.15f, 0.5f, 0.15f, 0.6f, 0, 1, 0, 1, 1, 0, 1);
                case ShapeType.Triangle: return (r, bw) => Polygon(r, bw, 0.5f, 0, 1, 1, 0, 1);
                case ShapeType.Hexagon: return (r, bw) => Polygon(r, bw, 0.25f, 0, 0.75f, 0, 1, 0.5f, 0.75f, 1, 0.25f, 1, 0, 0.5f);
                case ShapeType.Octagon: return (r, bw) => Polygon(r, bw, 0.3f, 0, 0.7f, 0, 1, 0.3f, 1, 0.7f, 0.7f, 1, 0.3f, 1, 0, 0.7f, 0, 0.3f);
                case ShapeType.Explosion: return Star;
                case ShapeType.SpeechBubble: return (r, bw) => Polygon(r, bw, 0, 0, 1, 0, 1, 0.75f, 0.45f, 0.75f, 0.2f, 1, 0.25f, 0.75f, 0, 0.75f);
                case ShapeType.BubbleUL: return BubbleUL;
                case ShapeType.Cloud: return Cloud;
                case ShapeType.LeftArrow: return (r, bw) => Polygon(r, bw, 0, 0.5f, 0.4f, 0, 0.4f, 0.25f, 1, 0.25f, 1, 0.75f, 0.4f, 0.75f, 0.4f, 1);
                case ShapeType.RightArrow: return (r, bw) => Polygon(r, bw, 1, 0.5f, 0.6f, 1, 0.6f, 0.75f, 0, 0.75f, 0, 0.25f, 0.6f, 0.25f, 0.6f, 0);
                case ShapeType.UpArrow: return (r, bw) => Polygon(r, bw, 0.5f, 0, 1, 0.4f, 0.75f, 0.4f, 0.75f, 1, 0.25f, 1, 0.25f, 0.4f, 0, 0.4f);
                case ShapeType.DownArrow: return (r, bw) => Polygon(r, bw, 0.5f, 1, 0, 0.6f, 0.25f, 0.6f, 0.25f, 0, 0.75f, 0, 0.75f, 0.6f, 1, 0.6f);
                case ShapeType.Checkmark: return (r, bw) => Polygon(r, bw, 0, 0.55f, 0.15f, 0.4f, 0.4f, 0.65f, 0.85f, 0.1f, 1, 0.25f, 0.4f, 0.95f);
                case ShapeType.Frame1: return (r, bw) => Frame(r, bw, 8);
                case ShapeType.Frame2: return (r, bw) => Frame(r, bw, 12);
                case ShapeType.Frame3: return (r, bw) => Frame(r, bw, 16);
                // Rectangle, and any number without a case, gets the plain four-corner box.
                default: return (r, bw) => Polygon(r, bw, 0, 0, 1, 0, 1, 1, 0, 1);
            }
        }

        /// <summary>
        /// Measured on the rectangle as passed in, before any border adjustment.
        /// </summary>
        static int Side(Rectangle r)
        {
            return Math.Min(r.Width, r.Height);
        }

        /// <summary>
        /// A closed figure through points given as shares (x, y, x, y, ...) of the rectangle left
        /// inside the border.
        /// </summary>
        static DrawingPath Polygon(Rectangle rect, int borderWidth, params float[] xy)
        {
            int x, y, w, h;
            // Points are scaled into the area inside the border, so a share of 0.5 with w = 100
            // lands at x + 50.
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            DrawingPath path = new DrawingPath();
            path.StartFigure();
            for (int i = 0; i < xy.Length; i += 2)
            {
                // xy must hold an even count of values, an x then a y for each point. j wraps to 0
                // at the last point, so the final edge runs back to the first.
                int j = (i + 2) % xy.Length;
                path.AddLine(x + xy[i] * w, y + xy[i + 1] * h, x + xy[j] * w, y + xy[j + 1] * h);
            }
            path.CloseFigure();
            return path;
        }

        static DrawingPath Ellipse(Rectangle rect, int borderWidth)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            DrawingPath path = new DrawingPath();
            path.StartFigure();
            // The two 180-degree arcs, starting at 0 and at 180 degrees, together trace the whole
            // ellipse.
            path.AddArc(x, y, w, h, 0, 180);
            path.AddArc(x, y, w, h, 180, 180);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// A twelve-pointed star, its inner points at 60% of the outer radius.
        /// </summary>
        static DrawingPath Star(Rectangle rect, int borderWidth)
        {
            const int points = 12;
            float[] xy = new float[points * 4];
            // Walks 24 vertices 15 degrees apart, starting straight up at -π/2. Even steps sit on
            // the outer radius 0.5 and odd steps on 0.3, both shares of the box around its centre.
            // i = 0 gives (0.5, 0), the top point, and the 24 vertices fill all 48 slots.
            for (int i = 0; i < points * 2; i++)
            {
                double angle = Math.PI * i / points - Math.PI / 2;
                float radius = i % 2 == 0 ? 0.5f : 0.3f;
                xy[i * 2] = 0.5f + radius * (float)Math.Cos(angle);
                xy[i * 2 + 1] = 0.5f + radius * (float)Math.Sin(angle);
            }
            return Polygon(rect, borderWidth, xy);
        }

        /// <summary>
        /// A rounded rectangle whose upper left corner stays square.
        /// </summary>
        static DrawingPath BubbleUL(Rectangle rect, int borderWidth)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            // d is the diameter of each rounded corner: a third of the outer rectangle's smaller
            // side, but at least 2. A 90 by 60 rectangle gives 20.
            int d = Math.Max(2, Side(rect) / 3);
            DrawingPath path = new DrawingPath();
            path.StartFigure();
            // The path starts at the top left corner and returns to it through CloseFigure, so
            // that corner stays square while the other three are arcs.
            path.AddLine(x, y, x + w - d, y);
            path.AddArc(x + w - d, y, d, d, 270, 90);
            path.AddArc(x + w - d, y + h - d, d, d, 0, 90);
            path.AddArc(x, y + h - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Four overlapping bumps along the top and three along the bottom.
        /// </summary>
        static DrawingPath Cloud(Rectangle rect, int borderWidth)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            float bw = w / 4f, bh = h / 2f;
            DrawingPath path = new DrawingPath();
            path.StartFigure();
            // Upper half-arcs, each a quarter of the width wide and half the height tall, run left
            // to right along the top.
            for (int i = 0; i < 4; i++)
                path.AddArc(x + i * bw, y, bw, bh, 180, 180);
            // Lower half-arcs are offset by half a bump and drawn right to left so the outline
            // keeps going round. With w = 80 they start at x + 50, x + 30 and x + 10.
            for (int i = 2; i >= 0; i--)
                path.AddArc(x + bw / 2 + i * bw, y + h - bh, bw, bh, 0, 180);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// A picture frame: the outer rectangle and, inside it, a second one a share of the
        /// smaller side in.
        /// </summary>
        static DrawingPath Frame(Rectangle rect, int borderWidth, int percent)
        {
            int x, y, w, h;
            IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out w, out h);
            // m is the inner rectangle's margin in whole pixels, taken from the outer rectangle's
            // smaller side. A 100 by 50 rectangle with percent 8 gives 50 * 8 / 100 = 4.
            int m = Side(rect) * percent / 100;
            DrawingPath path = new DrawingPath();
            path.StartFigure();
            path.AddLine(x, y, x + w, y);
            path.AddLine(x + w, y, x + w, y + h);
            path.AddLine(x + w, y + h, x, y + h);
            path.CloseFigure();
            // A second closed figure inside the first, traced in the same direction.
            path.StartFigure();
            path.AddLine(x + m, y + m, x + w - m, y + m);
            path.AddLine(x + w - m, y + m, x + w - m, y + h - m);
            path.AddLine(x + w - m, y + h - m, x + m, y + h - m);
            path.CloseFigure();
            return path;
        }
    }
}
