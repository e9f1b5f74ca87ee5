using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Button class of the Compass theme.
    /// </summary>
    public class CompassButtonClass : ThemeSetButtonClass
    {
        public CompassButtonClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
