using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Text box class of the Flat theme.
    /// </summary>
    public class FlatEditClass : ThemeSetEditClass
    {
        public FlatEditClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
