/*
 * Builds the page class for the Compass and Vivid themes with one subclass whose every part is the
 * same borderless, gradient-free rectangle filled from a theme colour reference.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Page class of the Compass and Vivid themes: one page filled with the theme's background colour,
    /// without a border.
    /// </summary>
    public abstract class ThemeSetWindowClass : ThemeWindowClass
    {
        protected ThemeSetWindowClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            AddSubClass(new DfltWindow(this, new ThemeSubClassId(group)));
        }

        private class DfltWindow : ThemedWindow
        {
            public DfltWindow(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default Page", id)
            {
            }

            /// <summary>
            /// The part kind is ignored: every part asked for is a new MainPart named Frame, so all
            /// window parts draw alike.
            /// </summary>
            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                return new MainPart(this);
            }

            private class MainPart : ThemePart
            {
                public MainPart(ThemeSubClass subClass) : base(subClass, "Frame")
                {
                    _prop.BgColor = new ThemeColorRef(null, 0, 0);
                    _prop.BgGradient = ThemeGradient.None;
                    _prop.BorderColor = new ThemeColorRef(null, null, 0);
                    // Width 0 leaves no border, and GetPartThickness then reserves no room for one
                    // in the layout.
                    _prop.BorderWidth = 0;
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }
    }
}
