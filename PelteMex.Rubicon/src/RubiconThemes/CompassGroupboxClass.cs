/*
 * Adds two group box subclasses under the Standard group, a drawn one and a hidden one, with sub
 * ids given without and with 1. The drawn one paints a body and then a title strip over it. It
 * insets the caption inside the title strip and reports a content area below the strip. Its props
 * come from casting _theme to CompassTheme, so this class only works inside that theme; any other
 * theme makes the cast throw InvalidCastException.
 */
using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Group box class of the Compass theme: a title strip in the theme's group box props over a body
    /// in its body props, and a hidden group box.
    /// </summary>
    public class CompassGroupboxClass : ThemeGroupboxClass
    {
        public CompassGroupboxClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
            AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, 1)));
        }

        private class DfltGroupbox : ThemedGroupbox
        {
            private ThemeProp _titleProp;

            public DfltGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Group Box", id)
            {
                _prop = ((CompassTheme)_theme).GroupboxBodyProps;
                _titleProp = ((CompassTheme)_theme).GroupboxProps;
            }

            /// <summary>
            /// The title strip is two and a half times the font size; the body starts one border
            /// width above its lower edge, so the two borders overlap.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // With font 12 and border 2, titleHeight is 30, so body starts 28 below the top
                // and is 28 shorter. Integer division rounds down: font 13 gives 32.
                int titleHeight = _titleProp.GetFontSize(props) * 5 / 2;
                int borderWidth = _prop.GetBorderWidth(props);

                Rectangle top = rect;
                top.Height = titleHeight;
                Rectangle body = rect;
                body.Y += titleHeight - borderWidth;
                body.Height -= titleHeight - borderWidth;

                // The body is drawn first, so the title strip paints over the border row the two
                // share.
                ThemeHelper.DrawThemeShape(drawer, body, _prop, props, state);
                ThemeHelper.DrawThemeShape(drawer, top, _titleProp, props, state);
            }

            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
            {
                int fontSize = _titleProp.GetFontSize(props);
                int borderRadius = ((CompassTheme)_theme).GroupboxRadius;
                // The caption is kept inside the strip's rounded corners and a quarter font size
                // from its top and bottom. For example, radius 8 and font 12 give X + 8, Width −
                // 16, Y + 3 and Height − 6.
                rect.X += borderRadius;
                rect.Width -= borderRadius * 2;
                rect.Y += fontSize / 4;
                rect.Height -= fontSize / 2;

                ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, state);
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                // Only the container area is narrowed; every other rect type gets the input
                // rectangle back.
                if (rectType != ThemeRect.ContainerControlArea)
                    return rect;

                int titleHeight = _titleProp.GetFontSize(props) * 5 / 2;
                // The inset is the larger of half the radius and the title border width. Radius 8,
                // border 2 and font 12 give an inset of 4, and the title side is inset by 32 (30 +
                // 2).
                int inset = Math.Max(((CompassTheme)_theme).GroupboxRadius / 2, _titleProp.GetBorderWidth(props));
                return ThemeHelper.InsetRect(rect, inset, inset, titleHeight + 2, inset);
            }
        }

        private class HiddenGroupbox : ThemedGroupbox
        {
            public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Hidden Group Box", id)
            {
            }

            /// <summary>
            /// Both draw methods are empty, so this subclass renders nothing; GetRect is inherited.
            /// </summary>
            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) { }

            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text) { }
        }
    }
}
