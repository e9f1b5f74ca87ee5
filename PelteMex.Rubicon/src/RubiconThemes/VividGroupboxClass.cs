/*
 * Registers six groupbox sub-classes with a theme class and gives each its default look and the
 * geometry of its body client area. Each visual default is written into ThemeProp objects inside
 * constructors; the variants derive from one another through a protected constructor that takes a
 * name, so the base defaults are filled in first and the derived constructor then overwrites only
 * the values it changes. VividGroupbox1 keeps two prop sets, one for a title bar and one for the
 * body, and places the body client area below the title. VividGroupbox3 keeps one prop set and
 * insets the client area evenly. HiddenGroupbox sets no props of its own.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class VividGroupboxClass : ThemeGroupboxClass
    {
        public VividGroupboxClass(Theme theme)
            : base(theme)
        {
            // Ids run 0 to 5 in registration order, which is not the order of the display names:
            // the hidden groupbox takes id 1, "Group Box 2" takes id 2, and so on.
            AddSubClass(new VividGroupbox1(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 0)));
            AddSubClass(new HiddenGroupbox(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 1)));
            AddSubClass(new VividGroupbox2(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 2)));
            AddSubClass(new VividGroupbox3(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 3)));
            AddSubClass(new VividGroupbox4(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 4)));
            AddSubClass(new VividGroupbox5(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 5)));
        }

        private class VividGroupbox1 : ThemedGroupbox
        {
            /// <summary>
            /// Points at GroupboxProps, while the inherited _prop points at GroupboxBodyProps.
            /// GetRect reads the title font size through this field and the border width through
            /// _prop.
            /// </summary>
            private ThemeProp _titleProp;

            public ThemeProp GroupboxProps;
            public ThemeProp GroupboxBodyProps;
            public int GroupboxRadius;

            /// <summary>
            /// The order of these steps matters. Both ThemeProp objects must exist before
            /// SetGroupboxProps writes into them, and the _prop and _titleProp links are set last.
            /// Derived constructors run after this one returns, so they can change a single value,
            /// as VividGroupbox2 does with the body colour.
            /// </summary>
            protected VividGroupbox1(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                GroupboxProps = new ThemeProp(_theme, null);
                GroupboxBodyProps = new ThemeProp(_theme, null);
                SetGroupboxProps();
                _prop = GroupboxBodyProps;
                _titleProp = GroupboxProps;
            }

            public VividGroupbox1(ThemeClass themeClass, ThemeSubClassId id)
                : this(themeClass, "Group Box 1", id)
            {
            }

            protected void SetGroupboxProps()
            {
                GroupboxProps.BgColor = Color.FromArgb(255, 150, 185, 250);
                GroupboxProps.BgGradient = ThemeGradient.VerticalGradient;
                GroupboxProps.BgGradientColor = Color.FromArgb(10, 60, 135);
                GroupboxProps.BorderColor = Color.FromArgb(255, 0, 170, 140);
                GroupboxProps.BorderWidth = 0;
                GroupboxProps.Shape = ShapeType.Rectangle;
                GroupboxProps.FontSize = 18;
                GroupboxProps.FontColor = new ThemeColorRef(null, 3, 0);
                GroupboxProps.FontBgColor = Color.Transparent;
                GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Bold);

                GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
                GroupboxBodyProps.BgGradient = ThemeGradient.NoGradient;
                GroupboxBodyProps.BorderColor = new ThemeColorRef(null, 6, 0);
                GroupboxBodyProps.BorderWidth = 3;
                GroupboxBodyProps.Shape = ShapeType.RoundRect;

                // The radius is not stored in the props; GetRect reads it only to size the client
                // inset.
                GroupboxRadius = 6;
            }

            /// <summary>
            /// The title height is 2.5 times the font size with integer division, so a font size of
            /// 18 gives 45. The rect is widened by the full border width and moved left and up by
            /// half of it, so the title spans the border stroke. A border of 3 moves it by 1 and
            /// widens it by 3.
            /// </summary>
            private Rectangle GetTitleRect(Rectangle rect, int txtSize, int borderWidth, int borderRadius)
            {
                int height = txtSize * 5 / 2;

                var r = rect;
                r.X -= borderWidth / 2;
                r.Width += borderWidth;
                r.Y -= borderWidth / 2;
                r.Height = height;

                rect.Height += borderWidth;
                return r;
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.BodyClientRect)
                {
                    int txtSize = _titleProp.GetFontSize(props);
                    int borderWidth = _prop.GetBorderWidth(props);
                    int borderRadius = GroupboxRadius;
                    // With the defaults, radius 6 and border 3 give max(3, 3) = 3.
                    int inset = Math.Max(borderRadius / 2, borderWidth);

                    // The body starts one pixel below the title bar. Its height runs from there
                    // to the rect's original bottom, less the border width.
                    int bodyTop = GetTitleRect(rect, txtSize, borderWidth, borderRadius).Bottom + 1;
                    // Example with rect Y = 0, Height = 200, font 18 and border 3: the title rect
                    // has Y = -1 and Height = 45, so its Bottom is 44. That makes bodyTop 45 and
                    // the height 200 - 45 - 3 = 152, before the inset of 3 on each side.
                    rect.Height = rect.Bottom - bodyTop - borderWidth;
                    rect.Y = bodyTop;
                    return ThemeHelper.InsetRect(rect, inset, inset, inset, inset);
                }
                return rect;
            }
        }

        private class VividGroupbox2 : VividGroupbox1
        {
            public VividGroupbox2(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Group Box 2", id)
            {
                // This variant differs from Group Box 1 only in the body fill reference.
                GroupboxBodyProps.BgColor = new ThemeColorRef(null, 2, 0);
            }
        }

        private class VividGroupbox3 : ThemedGroupbox
        {
            public ThemeProp GroupboxProps;
            public int GroupboxRadius;

            protected VividGroupbox3(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                GroupboxProps = new ThemeProp(_theme, null);
                SetGroupboxProps();
                _prop = GroupboxProps;
            }

            public VividGroupbox3(ThemeClass themeClass, ThemeSubClassId id)
                : this(themeClass, "Group Box 3", id)
            {
            }

            protected void SetGroupboxProps()
            {
                // Alpha 128 makes the fill half-transparent white over whatever lies behind it.
                GroupboxProps.BgColor = Color.FromArgb(128, 255, 255, 255);
                GroupboxProps.BorderColor = Color.FromArgb(255, 255, 255, 255);
                GroupboxProps.BorderWidth = 3;

                GroupboxRadius = 3;
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.BodyClientRect)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    // With radius 3 and border 3, the inset is max(1, 3) = 3. In Group Box 4 and 5
                    // the border width becomes 4, which makes the inset 4.
                    int inset = Math.Max(GroupboxRadius / 2, borderWidth);
                    return ThemeHelper.InsetRect(rect, inset, inset, inset, inset);
                }
                return rect;
            }
        }

        private class VividGroupbox4 : VividGroupbox3
        {
            private const int OuterBorderWidth = 1;
            private const int InnerBorderWidth = 3;

            public VividGroupbox4(ThemeClass themeClass, ThemeSubClassId id)
                : this(themeClass, "Group Box 4", id)
            {
            }

            /// <summary>
            /// The base constructor has already set the half-transparent fill and a width of 3.
            /// This constructor replaces both and copies InnerBorderColor into the props, so the
            /// colour must be assigned before it is read here.
            /// </summary>
            protected VividGroupbox4(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                OuterBorderColor = Color.FromArgb(255, 110, 110, 110);
                InnerBorderColor = Color.White;

                GroupboxProps.BgColor = Color.FromArgb(255, 134, 170, 220);
                GroupboxProps.BorderColor = InnerBorderColor;
                GroupboxProps.BorderWidth = 4;
            }

            public Color OuterBorderColor { get; set; }

            public Color InnerBorderColor { get; set; }
        }

        private class VividGroupbox5 : VividGroupbox4
        {
            public VividGroupbox5(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Group Box 5", id)
            {
                // The fill is the same colour as Group Box 4 at half opacity. The border settings
                // are inherited unchanged.
                GroupboxProps.BgColor = Color.FromArgb(128, 134, 170, 220);
            }
        }

        private class HiddenGroupbox : ThemedGroupbox
        {
            public HiddenGroupbox(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Hidden Group Box", id)
            {
            }
        }
    }
}
