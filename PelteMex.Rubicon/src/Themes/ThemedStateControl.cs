using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the check box and radio button subclasses: one slot per ThemeStateControlClassPart,
    /// left empty where the subclass makes no part of its own so the class's part is drawn.
    /// </summary>
    public class ThemedStateControl : ThemeSubClass
    {
        public ThemedStateControl(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
            foreach (ThemeStateControlClassPart part in Enum.GetValues(typeof(ThemeStateControlClassPart)))
                _partList.Add(CreatePart(part));
        }

        protected virtual ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            return null;
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            DrawPart(drawer, (int)ThemeStateControlClassPart.Background, rect, props, state);
        }
    }
}
