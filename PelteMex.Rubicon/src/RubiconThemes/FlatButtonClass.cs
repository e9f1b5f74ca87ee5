using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Button class of the Flat theme.
    /// </summary>
    public class FlatButtonClass : ThemeSetButtonClass
    {
        public FlatButtonClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
