using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Page class of the Compass theme.
    /// </summary>
    public class CompassWindowClass : ThemeSetWindowClass
    {
        public CompassWindowClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
