using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Check box and radio button class of the Vivid theme.
    /// </summary>
    public class VividStateControlClass : ThemeSetStateControlClass
    {
        public VividStateControlClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }

        protected override ThemeProp[] GetStateProps()
        {
            VividTheme theme = (VividTheme)_theme;
            return new[] { theme.CheckFrameProps, theme.CheckCheckProps, theme.RadioFrameProps, theme.RadioCheckProps };
        }
    }
}
