using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Combo Box class of the Vivid theme.
    /// </summary>
    public class VividComboBoxClass : ThemeSetComboBoxClass
    {
        public VividComboBoxClass(Theme theme) : base(theme, ThemeSubClassGroup.DefaultGroup)
        {
        }
    }
}
