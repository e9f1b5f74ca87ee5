using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Button class of the Compass, Flat and Vivid themes: one button in the theme's first style, and
    /// the theme's styles to pick from.
    /// </summary>
    public abstract class ThemeSetButtonClass : ThemeButtonClass
    {
        protected ThemeSetButtonClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            _supportsStyleSet = true;
            AddSubClass(new DfltButton(this, new ThemeSubClassId(group)));
        }

        private class DfltButton : ThemedButton
        {
            public DfltButton(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Button", id)
            {
                _prop.Copy(_theme.PropertyGroups[0].Properties[0].ThemeProp);
                _prop.UpdateCurVal();
            }
        }
    }
}
