using System.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Text box class of the Compass, Flat and Vivid themes: white, with a thin border in the theme's
    /// text colour.
    /// </summary>
    public abstract class ThemeSetEditClass : ThemeEditClass
    {
        protected ThemeSetEditClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            AddSubClass(new DfltEdit(this, new ThemeSubClassId(group)));
        }

        private class DfltEdit : ThemeSubClass
        {
            public DfltEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Text Box", id)
            {
                _prop.BgColor = Color.White;
                _prop.BgGradient = ThemeGradient.None;
                _prop.BorderColor = new ThemeColorRef(null, 1);
                _prop.BorderWidth = 1;
                _prop.Shape = ShapeType.Rectangle;
            }
        }
    }
}
