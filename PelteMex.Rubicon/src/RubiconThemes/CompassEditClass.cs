using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Text box class of the Compass theme.
    /// </summary>
    public class CompassEditClass : ThemeSetEditClass
    {
        public CompassEditClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
