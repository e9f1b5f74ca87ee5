using System;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the theme classes for check boxes and radio buttons. The class makes one part per
    /// ThemeStateControlClassPart, which its subclasses draw where they make none of their own.
    /// </summary>
    public class ThemeStateControlClass : ThemeClass
    {
        public ThemeStateControlClass(Theme theme, ThemeClass parentClass = null)
            : base(theme, null, "StateControl", parentClass)
        {
            foreach (ThemeStateControlClassPart part in Enum.GetValues(typeof(ThemeStateControlClassPart)))
                _partList.Add(CreatePart(part));
        }

        protected virtual ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
        {
            return new ThemePart(this, themeStateControlClassPart.ToString());
        }
    }
}
