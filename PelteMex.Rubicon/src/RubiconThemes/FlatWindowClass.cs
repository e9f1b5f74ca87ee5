/*
 * Defines the window theme class for the flat look and registers three window subclasses in the
 * Standard group with ids (0,0), (0,1) and (0,2): "Default Page", "Navigation Page" and "Modal
 * Page". Each subclass overrides CreatePart to return its own single "Frame" part, whose
 * constructor presets fill, border and shape. Window1 and Window2 derive from DfltWindow and
 * change only the part they create, plus, for Window2, the preview. Window2's part also paints a
 * title band across the top of the frame.
 */
#region Using Directives

using System.Drawing;

using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using PelteMex.Core;

using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

#endregion

namespace PelteMex.Rubicon.RubiconThemes
{
    //-----------------------------------------------------------------------------
    //	class FlatWindowClass
    //
    //-----------------------------------------------------------------------------
    public class FlatWindowClass : ThemeWindowClass
    {
        //-----------------------------------------------------------------------------
        //	Creator

        public FlatWindowClass(Theme theme) : base(theme, null)
        {
            // The three ids differ only in the last number, which keeps the subclasses distinct
            // inside this class.
            AddSubClass(new DfltWindow(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, 0, 0)));
            AddSubClass(new Window1(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, 0, 1)));
            AddSubClass(new Window2(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, 0, 2)));
        }

        //-----------------------------------------------------------------------------
        //	SubClasses

        class DfltWindow : ThemedWindow
        {
            //-----------------------------------------------------------------------------
            //	Overridables

            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                // The part argument is ignored, so every part request returns a new default frame
                // part.
                return new mainPart(this);
            }

            //-----------------------------------------------------------------------------
            //Creator

            public DfltWindow(ThemeClass themeClass, ThemeSubClassId id) : this(themeClass, "Default Page", id)
            {
            }

            /// <summary>
            /// Protected so that derived windows can pass their own display name while reusing this
            /// base setup.
            /// </summary>
            protected DfltWindow(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
            }

            private class mainPart : ThemePart
            {
                public mainPart(ThemeSubClass subClass): base(subClass, "Frame")
                {
                    // Default frame: a borderless rectangle filled from palette reference (0,0).
                    _prop.BgColor = new ThemeColorRef(null, 0, 0);
                    _prop.BgGradient = ThemeGradient.None;
                    _prop.BorderColor = new ThemeColorRef(null, null, 0);
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }

        class Window1 : DfltWindow
        {
            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                // Replaces the default frame with one that differs only in its fill reference.
                return new mainPart1(this);
            }

            public Window1(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Navigation Page", id)
            {
            }

            public override void DrawPart(ShapeDrawer drawer, int partIdx, Rectangle rect, ThemeProp props, ControlState state)
            {
                base.DrawPart(drawer, partIdx, rect, props, state);
            }

            private class mainPart1 : ThemePart
            {
                public mainPart1(ThemeSubClass subClass)
                    : base(subClass, "Frame")
                {
                    // Uses reference (2,0) instead of (0,0); otherwise identical to the default
                    // frame.
                    _prop.BgColor = new ThemeColorRef(null, 2, 0);
                    _prop.BgGradient = ThemeGradient.None;
                    _prop.BorderColor = new ThemeColorRef(null, null, 0);
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }

        class Window2 : DfltWindow
        {
            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                return new mainPart2(this);
            }

            public Window2(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Modal Page", id)
            {
            }

            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // The preview ignores the incoming props and state and always draws the first part
                // in Normal state.
                _parts[0].Draw(drawer, rect, ControlState.Normal);
            }

            private class mainPart2 : ThemePart
            {
                public mainPart2(ThemeSubClass subClass)
                    : base(subClass, "Frame")
                {
                    _prop.BgColor = new ThemeColorRef(null, 0, 0);
                    _prop.BgGradient = ThemeGradient.None;
                    // The only one of the three frames with a visible 1-pixel border.
                    _prop.BorderColor = new ThemeColorRef(Color.Black, 0, 0);
                    _prop.BorderWidth = 1;
                    _prop.Shape = ShapeType.Rectangle;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    // The base drawing runs first, and the whole frame is then painted again with
                    // the shape drawn below, so the title band sits on top of both.
                    base.Draw(drawer, rect, props, state);

                    Rectangle wholeRect = rect;

                    // The fill brush uses the gradient and colors resolved from props, with the
                    // background color adjusted for the current control state.
                    Brush brush = ThemeHelper.CreateBrush(wholeRect, _prop.GetBgGradient(props), IThemeHelper.StateColor(_prop.GetBgColor(props), state), _prop.GetBgGradientColor(props));
                    int borderWidth = _prop.GetBorderWidth(props);
                    Pen pen = new Pen(IThemeHelper.StateColor(_prop.GetBorderColor(props), state), borderWidth, ThemeLineStyle.Solid);

                    ThemeHelper.DrawShape(drawer, wholeRect, brush, pen);
                    // The title band is 75 pixels, capped at a quarter of the window height using
                    // integer division. For example, height 200 gives 200/4 = 50, so the band is
                    // 50; height 400 gives 100, so it stays 75.
                    int titleHeight = 75;

                    if ((wholeRect.Height / 4) < titleHeight)
                        titleHeight = wholeRect.Height / 4;

                    // The title fill is a fixed color rather than a palette value, so it ignores
                    // both props and state.
                    Color clrFrom = Color.FromArgb(255, 255, 0);
                    Color clrTo = Color.Black;

                    // The band is titleHeight minus 2 tall. In the 200-pixel example it is 48
                    // pixels, which leaves the two separator lines drawn below at offsets 48 and
                    // 49.
                    Rectangle rectTitle = new Rectangle(wholeRect.X, wholeRect.Y, wholeRect.Width, titleHeight - 2);

                    ThemeHelper.DrawShape(drawer, rectTitle, clrFrom, Color.Black, 1, ThemeLineStyle.Solid);

                    Point pt1 = new Point(wholeRect.X, wholeRect.Y + (titleHeight - 2));
                    Point pt2 = new Point(wholeRect.Right, wholeRect.Y + (titleHeight - 2));

                    // Two stacked 1-pixel black lines span the full width, forming a 2-pixel
                    // separator under the title band.
                    drawer.DrawLine(pt1, pt2, new Pen(clrTo, 1, ThemeLineStyle.Solid));
                    drawer.DrawLine(new Point(pt1.X, pt1.Y + 1), new Point(pt2.X, pt2.Y + 1), new Pen(clrTo, 1, ThemeLineStyle.Solid));
                }
            }
        }
    }
}

//-----------------------------------------------------------------------------
