using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Flat theme.
    /// </summary>
    public class FlatScrollBarClass : ThemeSetScrollBarClass
    {
        public FlatScrollBarClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
