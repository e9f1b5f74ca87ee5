/*
 * Gives the edit theme class a single text box look: a white background, a dark gray border one
 * pixel wide and a RoundedPixels2 shape. Its id is built in the Buttons group with the Default
 * value, which is 0. Only the Shape rectangle goes through the base calculation, and drawing is
 * handed entirely to the base class.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class SystemPagesEditClass : ThemeEditClass
    {
        internal enum EditSubClassId
        {
            Default
        } // EditSubClassId

        public SystemPagesEditClass(Theme theme)
            : base(theme)
        {
            AddSubClass(new SystemPagesEdit(this, new ThemeSubClassId(ThemeSubClassGroup.Buttons, 0, (int)EditSubClassId.Default)));
        }


        class SystemPagesEdit : ThemeSubClass
        {
            public SystemPagesEdit(
              ThemeClass themeClass,
              ThemeSubClassId id)
              : base(themeClass, "System Pages Text Box", id)
            {
                _prop.BgColor = new ThemeColorRef(Color.White, 0);
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 64, 64, 64), 0);
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.RoundedPixels2;
            }


            /// <summary>
            /// Only the Shape rectangle is computed by the base class. Every other rectangle type
            /// returns the input rect unchanged.
            /// </summary>
            public override Rectangle GetRect(
                ThemeRect rectType,
                Rectangle rect,
                ThemeProp props)
            {
                switch (rectType)
                {
                    case ThemeRect.Shape:
                        return base.GetRect(rectType, rect, props);
                    default:
                        return rect;
                }
            }

            /// <summary>
            /// Forwards every argument unchanged, so the drawing comes entirely from ThemeSubClass.
            /// </summary>
            public override void Draw(
                ShapeDrawer drawer,
                Rectangle rect,
                ThemeProp props,
                ControlState state)
            {
                base.Draw(drawer, rect, props, state);
            }
        }
    }
}
