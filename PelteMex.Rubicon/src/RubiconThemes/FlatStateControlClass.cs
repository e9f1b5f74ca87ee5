using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Check box and radio button class of the Flat theme.
    /// </summary>
    public class FlatStateControlClass : ThemeSetStateControlClass
    {
        public FlatStateControlClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }

        protected override ThemeProp[] GetStateProps()
        {
            FlatTheme theme = (FlatTheme)_theme;
            return new[] { theme.CheckFrameProps, theme.CheckCheckProps, theme.RadioFrameProps, theme.RadioCheckProps };
        }
    }
}
