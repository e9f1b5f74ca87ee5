using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for combo boxes; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeComboBoxClass : ThemeClass
    {
        public ThemeComboBoxClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "ComboBox", parentClass)
        {
        }
    }
}
