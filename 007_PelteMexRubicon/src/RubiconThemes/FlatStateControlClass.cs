using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Check box and radio button class of the Flat theme. Its frame and check parts take the
    /// theme's check and radio props; the check shows only in the checked (activated) states.
    /// </summary>
    public class FlatStateControlClass : ThemeStateControlClass
    {
        public FlatStateControlClass(Theme theme) : base(theme)
        {
            _supportsStyleSet = true;
            AddSubClass(new DfltStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
        }

        protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            FlatTheme theme = (FlatTheme)_theme;
            switch (themeStateControlClassPart)
            {
                case ThemeStateControlClassPart.CheckFrame: return new PropPart(this, "CheckFrame", theme.CheckFrameProps, false);
                case ThemeStateControlClassPart.Check: return new PropPart(this, "Check", theme.CheckCheckProps, true);
                case ThemeStateControlClassPart.RadioFrame: return new PropPart(this, "RadioFrame", theme.RadioFrameProps, false);
                case ThemeStateControlClassPart.Radio: return new PropPart(this, "Radio", theme.RadioCheckProps, true);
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
