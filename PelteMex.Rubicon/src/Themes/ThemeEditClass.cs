using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for text boxes and message windows; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeEditClass : ThemeClass
    {
        public ThemeEditClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "Edit", parentClass)
        {
        }
    }
}
