using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Compass theme.
    /// </summary>
    public class CompassScrollBarClass : ThemeSetScrollBarClass
    {
        public CompassScrollBarClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
