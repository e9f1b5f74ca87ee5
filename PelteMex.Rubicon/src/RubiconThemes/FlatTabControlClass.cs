/*
 * Tab control class that gives the base ThemeSetTabControlClass four props from FlatTheme, in this
 * order: tab, selected tab, background and no-background.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Tab control class of the Flat theme.
    /// </summary>
    public class FlatTabControlClass : ThemeSetTabControlClass
    {
        public FlatTabControlClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }

        protected override ThemeProp[] GetTabProps()
        {
            FlatTheme theme = (FlatTheme)_theme;
            return new[] { theme.TabProps, theme.TabSelectProps, theme.TabBackgroundProps, theme.TabNoBackgroundProps };
        }
    }
}
