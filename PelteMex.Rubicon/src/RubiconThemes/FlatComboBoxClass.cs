using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Combo Box class of the Flat theme.
    /// </summary>
    public class FlatComboBoxClass : ThemeSetComboBoxClass
    {
        public FlatComboBoxClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
