using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Combo Box class of the Compass, Flat and Vivid themes; its single subclass keeps the base
    /// drawing.
    /// </summary>
    public abstract class ThemeSetComboBoxClass : ThemeComboBoxClass
    {
        protected ThemeSetComboBoxClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            AddSubClass(new DfltComboBox(this, new ThemeSubClassId(group)));
        }

        private class DfltComboBox : ThemedComboBox
        {
            public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Combo Box", id)
            {
            }
        }
    }
}
