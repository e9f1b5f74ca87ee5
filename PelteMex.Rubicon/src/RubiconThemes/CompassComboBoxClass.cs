using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Combo Box class of the Compass theme.
    /// </summary>
    public class CompassComboBoxClass : ThemeSetComboBoxClass
    {
        public CompassComboBoxClass(Theme theme) : base(theme, ThemeSubClassGroup.Standard)
        {
        }
    }
}
