using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for tab controls; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeTabControlClass : ThemeClass
    {
        public ThemeTabControlClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "TabControl", parentClass)
        {
        }
    }
}
