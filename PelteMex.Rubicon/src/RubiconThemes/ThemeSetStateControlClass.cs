/*
 * Builds the check box and radio button class shared by the Compass, Flat and Vivid themes. The
 * class's own parts take their props from the four that a derived theme class returns from
 * GetStateProps, while its one subclass adds only a transparent background. Because the class
 * supports style sets, a property group id is looked up in the theme's style set class. The check
 * and radio marks draw only in the activated states, shrunk inside their frames.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Check box and radio button class of the Compass, Flat and Vivid themes. Its frame and check
    /// parts take the theme's check and radio props; the check shows only in the checked
    /// (activated) states.
    /// </summary>
    public abstract class ThemeSetStateControlClass : ThemeStateControlClass
    {
        protected ThemeSetStateControlClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            // Makes GetSubClass send property group ids on to the theme's style set class instead
            // of searching this class's own subclasses.
            _supportsStyleSet = true;
            AddSubClass(new DfltStateControl(this, new ThemeSubClassId(group)));
        }

        /// <summary>
        /// The theme's check frame, check, radio frame and radio props, in that order.
        /// </summary>
        protected abstract ThemeProp[] GetStateProps();

        protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            // The array is fetched on each call and indexed 0 to 3, so a derived class must return
            // all four props in the documented order.
            ThemeProp[] props = GetStateProps();
            switch (themeStateControlClassPart)
            {
                // Frames pass false and draw in every state; the check and radio pass true and
                // draw only when checked.
                case ThemeStateControlClassPart.CheckFrame: return new PropPart(this, "CheckFrame", props[0], false);
                case ThemeStateControlClassPart.Check: return new PropPart(this, "Check", props[1], true);
                case ThemeStateControlClassPart.RadioFrame: return new PropPart(this, "RadioFrame", props[2], false);
                case ThemeStateControlClassPart.Radio: return new PropPart(this, "Radio", props[3], true);
                default: return base.CreatePart(themeStateControlClassPart);
            }
        }

        private class PropPart : ThemePart
        {
            readonly bool _checkedOnly;

            public PropPart(ThemeClass themeClass, string name, ThemeProp props, bool checkedOnly) : base(themeClass, name)
            {
                _checkedOnly = checkedOnly;
                UpdateProp(props);
            }

            public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                // A check part in any non-activated state draws nothing. When activated, it is
                // inset by a fifth of the rectangle's width, 4 pixels for a 20-pixel-wide box.
                if (!_checkedOnly)
                    base.Draw(drawer, rect, props, state);
                else if (state == ControlState.Activated || state == ControlState.ActivatedHover ||
                         state == ControlState.ActivatedPressed || state == ControlState.ActivatedDisabled)
                    base.Draw(drawer, ThemeHelper.InsetRect(rect, rect.Width / 5), props, state);
            }
        }

        private class DfltStateControl : ThemedStateControl
        {
            public DfltStateControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Check Box", id)
            {
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                return themeStateControlClassPart == ThemeStateControlClassPart.Background ? new BackgroundPart(this) : null;
            }

            private class BackgroundPart : ThemePart
            {
                public BackgroundPart(ThemeSubClass subClass) : base(subClass, "Background")
                {
                    _prop.BgColor = Color.Transparent;
                    _prop.BorderColor = Color.Transparent;
                }
            }
        }
    }
}
