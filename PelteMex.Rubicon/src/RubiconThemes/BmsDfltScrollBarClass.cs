/*
 * Gives the default theme's scroll bar class one subclass in the Wrapped group. All drawing and
 * properties come from ThemedScrollBar; the nested class only supplies the name "Default
 * ScrollBar".
 */
using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Like the combo box class, it leaves _supportsStyleSet untouched and registers exactly one
    /// subclass.
    /// </summary>
    public class BmsDfltScrollBarClass : ThemeScrollBarClass
    {
        //-------------------------------------------------------
        // Constructor
        //-------------------------------------------------------
        public BmsDfltScrollBarClass(Theme theme)
            : base(theme)
        {
            // Create all the default subclasses for this class
            AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.Wrapped)));
        }

        //-------------------------------------------------------
        // Default ScrollBar Class
        //-------------------------------------------------------
        private class DfltScrollBar : ThemedScrollBar
        {
            //-------------------------------------------------------
            // Constructor
            //-------------------------------------------------------
            public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default ScrollBar", id)
            {
            }
        }
    }

}
