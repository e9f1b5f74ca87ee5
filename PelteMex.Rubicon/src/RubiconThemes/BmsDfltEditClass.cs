/*
 * Gives the default theme's text box class one Wrapped subclass. It derives directly from
 * ThemeSubClass rather than a Themed control type, so all it adds is its stored defaults: border
 * and background colour refs built with a null colour and the numbers 1 and 0, a font size of 16,
 * and a border width of 1.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class BmsDfltEditClass : ThemeEditClass
    {
        //-------------------------------------------------------
        // Constructor
        //-------------------------------------------------------
        public BmsDfltEditClass(Theme theme)
            : base(theme)
        {
            // Create all the default subclasses for this class
            AddSubClass(new DfltEdit(this, new ThemeSubClassId(ThemeSubClassGroup.Wrapped)));
        }

        //-------------------------------------------------------
        // Default Edit Class
        //-------------------------------------------------------
        private class DfltEdit : ThemeSubClass
        {
            //-------------------------------------------------------
            // Constructor
            //-------------------------------------------------------
            public DfltEdit(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default Text Box", id)
            {
                // Store the default property values of the DfltEdit subclass
                _prop.BorderColor = new ThemeColorRef(null, 1);
                // Font size is set only here; none of the other default subclasses in these
                // classes set FontSize.
                _prop.FontSize = 16;
                _prop.BorderWidth = 1;
                // Background uses the same null-colour form as the border but with the number 0 in
                // place of 1.
                _prop.BgColor = new ThemeColorRef(null, 0);
            }
        }
    }
}
