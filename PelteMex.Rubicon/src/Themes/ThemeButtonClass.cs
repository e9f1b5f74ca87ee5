using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for buttons; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeButtonClass : ThemeClass
    {
        public ThemeButtonClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "Button", parentClass)
        {
        }
    }
}
