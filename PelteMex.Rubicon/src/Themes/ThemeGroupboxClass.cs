using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for group boxes; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeGroupboxClass : ThemeClass
    {
        public ThemeGroupboxClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "Groupbox", parentClass)
        {
        }
    }
}
