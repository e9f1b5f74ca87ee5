/*
 * Tab control class that gives the base ThemeSetTabControlClass four props from CompassTheme; the
 * last two are both the theme's tab background props.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Tab control class of the Compass theme.
    /// </summary>
    public class CompassTabControlClass : ThemeSetTabControlClass
    {
        public CompassTabControlClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }

        protected override ThemeProp[] GetTabProps()
        {
            CompassTheme theme = (CompassTheme)_theme;
            return new[] { theme.TabProps, theme.TabSelectProps, theme.TabBackgroundProps, theme.TabBackgroundProps };
        }
    }
}
