using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for lines; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeLineClass : ThemeClass
    {
        public ThemeLineClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "Line", parentClass)
        {
        }
    }
}
