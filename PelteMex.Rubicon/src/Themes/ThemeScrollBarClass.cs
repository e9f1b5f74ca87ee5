using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for scroll bars; a theme's class of this type adds its subclasses.
    /// </summary>
    public class ThemeScrollBarClass : ThemeClass
    {
        public ThemeScrollBarClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "ScrollBar", parentClass)
        {
        }
    }
}
