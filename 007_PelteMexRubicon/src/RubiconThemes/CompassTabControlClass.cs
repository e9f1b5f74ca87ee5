using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Tab control class of the Compass theme: tabs in the theme's tab props, the selected tab and the
    /// body in its selected and background props.
    /// </summary>
    public class CompassTabControlClass : ThemeTabControlClass
    {
        public CompassTabControlClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
        }

        private class DfltTabControl : ThemedTabControl
        {
            public DfltTabControl(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Tab Control", id)
            {
            }

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                CompassTheme theme = (CompassTheme)_theme;
                ThemePart part = new ThemePart(this, themedTabControlPart.ToString());
                switch (themedTabControlPart)
                {
                    case ThemedTabControlPart.TABSEL: part.UpdateProp(theme.TabSelectProps); break;
                    case ThemedTabControlPart.BODY: part.UpdateProp(theme.TabBackgroundProps); break;
                    case ThemedTabControlPart.TABBODY: part.UpdateProp(theme.TabBackgroundProps); break;
                    default: part.UpdateProp(theme.TabProps); break;
                }
                return part;
            }
        }
    }
}
