/*
 * Defines the default theme's page background with one Wrapped window subclass. Its CreatePart
 * returns a new "Frame" part for every part kind it is asked for. That part stores a plain
 * rectangle fill from a null-colour reference with the number 0, with gradient off. Its border
 * colour reference has both values null, and the border width is 0.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    //-------------------------------------------------------
    // WindowClass class
    //-------------------------------------------------------
    public class BmsDfltWindowClass : ThemeWindowClass
    {
        //-------------------------------------------------------
        // Constructor
        //-------------------------------------------------------
        public BmsDfltWindowClass(Theme theme)
            : base(theme)
        {
            // Create Parts
            AddSubClass(new DfltWindow(this, new ThemeSubClassId(ThemeSubClassGroup.Wrapped)));
        }

        //-------------------------------------------------------
        // Window Class
        //-------------------------------------------------------
        private class DfltWindow : ThemedWindow
        {
            //-------------------------------------------------------
            // Create Parts
            //-------------------------------------------------------
            protected override ThemePart CreatePart(ThemedWindowPart part)
            {
                // The part argument is ignored. Each call builds a new mainPart, so every window
                // part gets the same Frame settings but its own instance.
                return new mainPart(this);
            }

            //-------------------------------------------------------
            // Constructor
            //-------------------------------------------------------
            public DfltWindow(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default Page", id)
            {
                // empty
            }

            //-------------------------------------------------------
            // mainPart class
            //-------------------------------------------------------
            private class mainPart : ThemePart
            {
                //-------------------------------------------------------
                // Constructor
                //-------------------------------------------------------
                public mainPart(ThemeSubClass subClass)
                    : base(subClass, "Frame")
                {
                    _prop.BgColor = new ThemeColorRef(null, 0);
                    // Gradient is switched off, so no BgGradientColor is set for this part.
                    _prop.BgGradient = ThemeGradient.None;
                    // Both arguments are null, so this border ref names neither a fixed colour nor
                    // a number; the next line also sets the width to 0.
                    _prop.BorderColor = new ThemeColorRef(null, null);
                    _prop.BorderWidth = 0;
                    // A plain rectangle, the same shape the button class uses for its "Rectangle
                    // Button" look.
                    _prop.Shape = ShapeType.Rectangle;
                }
            }
        }
    }
}
