using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for pages (windows); a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeWindowClass : ThemeClass
    {
        public ThemeWindowClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "Window", parentClass)
        {
        }
    }
}
