using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Combo Box class of the Flat theme; its single subclass keeps the base drawing.
    /// </summary>
    public class FlatComboBoxClass : ThemeComboBoxClass
    {
        public FlatComboBoxClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
        }

        private class DfltComboBox : ThemedComboBox
        {
            public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Combo Box", id)
            {
            }
        }
    }
}
