using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// The parts of a page (window) subclass.
    /// </summary>
    public enum ThemedWindowPart
    {
        Frame
    }

    /// <summary>
    /// Base of the page (window) subclasses: makes one part per ThemedWindowPart and draws the
    /// frame.
    /// </summary>
    public class ThemedWindow : ThemeSubClass
    {
        public ThemedWindow(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
            foreach (ThemedWindowPart part in Enum.GetValues(typeof(ThemedWindowPart)))
                _partList.Add(CreatePart(part));
        }

        protected virtual ThemePart CreatePart(ThemedWindowPart part)
        {
            return new ThemePart(this, part.ToString());
        }

        public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
        {
            DrawPart(drawer, (int)ThemedWindowPart.Frame, rect, props, state);
        }
    }
}
