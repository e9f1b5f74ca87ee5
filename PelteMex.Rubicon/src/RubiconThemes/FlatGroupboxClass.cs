/*
 * Supplies the group box drawing for the flat theme. The constructor registers a drawn variant
 * under the standard group and an invisible one under standard id 1. The drawn variant reads its
 * title props, body props and radius from FlatTheme, so that theme must build them before this
 * class is created. Draw, DrawText and GetRect each work out the title strip height from the title
 * font size in the same way.
 */
using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class FlatGroupboxClass : ThemeGroupboxClass
    {
        public FlatGroupboxClass(Theme theme) : base(theme) 
        {
            AddSubClass(new DfltGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));

            AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, 1)));
        }

        /// <summary>
        /// Draws a title strip stacked over a body; _prop from the base holds the body props and
        /// _titleProp the title props.
        /// </summary>
        class DfltGroupbox : ThemedGroupbox
        {
            private const int _margin = 5;
            private ThemeProp _titleProp;

            public DfltGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Group Box", id)
            {
                _prop = ((FlatTheme)_theme).GroupboxBodyProps;
                _titleProp = ((FlatTheme)_theme).GroupboxProps;
            }

            private void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, int txtSize, int borderWidth, int borderRadius)
            {
                // The title is two and a half font heights, truncated by integer math: size 14
                // gives 35, and the preview size 5 gives 12.
                int titleHeight = txtSize * 5 / 2;

                Rectangle top = rect;
                top.Height = titleHeight;

                Rectangle body = rect;
                // The body starts borderWidth pixels above the strip's bottom so the two borders
                // overlap rather than double. With 35 and 2 it starts 33 down, and its height
                // shrinks by 33, so its bottom stays on rect's bottom.
                body.Y += (titleHeight) - borderWidth;
                body.Height -= (titleHeight) - borderWidth;

                // The body is drawn first so that the title, drawn second, covers the overlapping
                // band.
                ThemeHelper.DrawThemeShape(drawer, body, _prop, props, state);
                ThemeHelper.DrawThemeShape(drawer, top, _titleProp, props, state);
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                int txtSize = _titleProp.GetFontSize(props);
                int borderWidth = _prop.GetBorderWidth(props);
                int borderRadius = ((FlatTheme)_theme).GroupboxRadius;

                Draw(drawer, rect, props, state, txtSize, borderWidth, borderRadius);
            }

            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                Draw(drawer, rect, props, state, 5, 1, 2);
            }

            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text)
            {
                //Shift down, in, and size-down the text.
                int fontSize = _titleProp.GetFontSize(props);
                int borderRadius = ((FlatTheme)_theme).GroupboxRadius;
                rect.X += borderRadius;
                rect.Width -= borderRadius * 2;//could be negative
                // Font size 14 moves the text down 3 and shortens it by 7; with GroupboxRadius 0
                // there is no side inset.
                rect.Y += fontSize / 4;
                rect.Height -= fontSize / 2;//could be negative

                ThemeHelper.DrawThemeText(drawer, text, rect, _titleProp, props, state);
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                // Only the container area is changed; every other rect type is returned as given.
                if (rectType == ThemeRect.ContainerControlArea)
                {
                    int titleHeight = _titleProp.GetFontSize(props) * 5 / 2;
                    int borderWidth = _titleProp.GetBorderWidth(props);
                    // The side inset is half the radius but never less than the title border
                    // width. With radius 0, width 2 and font 14, one side is inset by 37 and the
                    // others by 2.
                    int borderRadius = Math.Max(((FlatTheme)_theme).GroupboxRadius / 2, borderWidth);

                    //"balanced" margins
                    return ThemeHelper.InsetRect(rect, borderRadius, borderRadius, titleHeight + 2, borderRadius);
                }

                return rect;
            }
        }

        /// <summary>
        /// Paints neither frame nor title, so child controls show without a visible box.
        /// </summary>
        class HiddenGroupbox : ThemedGroupbox
        {
            public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Hidden Group Box", id)
            {
            }


            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state) { }
            public override void DrawText(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state, string text) { }
        }
    }
}
