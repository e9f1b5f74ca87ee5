using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Check box and radio button class of the Compass theme.
    /// </summary>
    public class CompassStateControlClass : ThemeSetStateControlClass
    {
        public CompassStateControlClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }

        protected override ThemeProp[] GetStateProps()
        {
            CompassTheme theme = (CompassTheme)_theme;
            return new[] { theme.CheckFrameProps, theme.CheckCheckProps, theme.RadioFrameProps, theme.RadioCheckProps };
        }
    }
}
