/*
 * Gives the default theme's combo box class one subclass in the Wrapped group. Drawing and
 * properties come entirely from ThemedComboBox; the nested class only sets the name "Default Combo
 * Box".
 */
using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Unlike BmsDfltButtonClass, the constructor leaves _supportsStyleSet untouched and registers
    /// exactly one subclass.
    /// </summary>
    public class BmsDfltComboBoxClass : ThemeComboBoxClass
    {
        //-------------------------------------------------------
        // Constructor
        //-------------------------------------------------------
        public BmsDfltComboBoxClass(Theme theme)
            : base(theme)
        {
            // Create all the default subclasses for this class
            AddSubClass(new DfltComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.Wrapped)));
        }

        //-------------------------------------------------------
        // Default ComboBox Class
        //-------------------------------------------------------
        private class DfltComboBox : ThemedComboBox
        {
            //-------------------------------------------------------
            // Constructor
            //-------------------------------------------------------
            public DfltComboBox(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default Combo Box", id)
            {
            }
        }
    }

}
