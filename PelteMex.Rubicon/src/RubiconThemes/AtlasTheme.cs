using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Standard theme for the board tool, holding a ten colour palette, one default style set and
    /// one class per control type.
    /// </summary>
    public class AtlasTheme : Theme
    {
        public override string FriendlyName
        {
            // This name is what users see.
            get { return "Boardmaker Standard Theme"; }
        }

        public AtlasTheme(Theme parentTheme) : base(parentTheme)
        {
            // Setting the guid so that we can identify the theme as we create it, otherwise it will be lost with the use of references and the constructor that takes a guid as a param
            _uniqueID = new Guid("E2E4C59A-BA29-4789-8BE9-CDADD7EF7414");

            // Define 10 colors to be used in the theme style set
            ThemeColor[] themeColorArray =
            {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 000, 000, 000)),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 238, 236, 225)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 031, 073, 125)),
                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 079, 129, 189)),
                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 192, 080, 077)),
                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 155, 187, 089)),
                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 128, 100, 162)),
                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 075, 172, 198)),
                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 247, 150, 070))
            };
            
            // Create the default style set for the theme
            ThemeStyleSet styleSet = new ThemeStyleSet(this, "Xpress Default", themeColorArray);
            // The style set is added first, so it becomes index 0, the index CurStyleSet picks
            // below.
            _styleSetList.Add(styleSet);

            // Define 4 set of properties for each shape sub class to be used in default style set
            ThemePropSetup[] colorIndexProps = new ThemePropSetup[ 4 ];

            // Create the set of properties
            for( int i = 0; i < colorIndexProps.Length; i++ )
                colorIndexProps[ i ] = new ThemePropSetup( this );

            // Set some common property value that is shared among these subclasses.
            for( int i = 0; i < colorIndexProps.Length; i++ ) {
                // Rectangle is only the shared default; later assignments give three of the four
                // looks a rounded shape.
                colorIndexProps[ i ].Shape = ShapeType.Rectangle;
                colorIndexProps[ i ].BorderStyle = ThemeLineStyle.Normal;
            }

            // Custom property setup for button groups
            colorIndexProps[ 0 ].Name = "Standard Button";
            // A ThemeColorRef holds either a fixed colour with a null index or a null colour with
            // a palette index: this fill is fixed white.
            colorIndexProps[ 0 ].BgColor = new ThemeColorRef( Color.White, null );
            colorIndexProps[ 0 ].BgGradient = ThemeGradient.None;
            colorIndexProps[ 0 ].BgGradientColor = new ThemeColorRef( Color.White, null );
            // Palette index 4 is the fifth entry, Accent1.
            colorIndexProps[ 0 ].BorderColor = new ThemeColorRef( null, 4 );
            colorIndexProps[ 0 ].BorderWidth = 2;
            colorIndexProps[ 0 ].Shape = ShapeType.RoundRectangle;

            colorIndexProps[ 1 ].Name = "Colored Fill";
            // Palette index 0, so the fill follows whatever the first palette colour is.
            colorIndexProps[ 1 ].BgColor = new ThemeColorRef( null, 0 );
            colorIndexProps[ 1 ].BgGradient = ThemeGradient.None; // disable gradient
            colorIndexProps[ 1 ].BgGradientColor = new ThemeColorRef( Color.White, null );
            // The third argument is passed through to ThemeColorRef together with palette index 0.
            colorIndexProps[ 1 ].BorderColor = new ThemeColorRef( null, 0, 5 );
            colorIndexProps[ 1 ].BorderWidth = 1;
            // Uses the same palette colour as the border of look 1 for the gradient end, and a
            // fixed white border.
            colorIndexProps[ 2 ].Name = "Gradient Fill 1";
            colorIndexProps[ 2 ].BgColor = new ThemeColorRef( null, 0 );
            colorIndexProps[ 2 ].BgGradient = ThemeGradient.LeftDiagonal;
            colorIndexProps[ 2 ].BgGradientColor = new ThemeColorRef( null, 0, 5 );
            colorIndexProps[ 2 ].BorderColor = new ThemeColorRef( Color.White, null );
            colorIndexProps[ 2 ].BorderWidth = 3;
            colorIndexProps[ 2 ].Shape = ShapeType.RoundRectangle;

            // Look 3 blends from palette colour 0 into fixed white, going diagonally upward.
            colorIndexProps[ 3 ].Name = "Gradient Fill 2";
            colorIndexProps[ 3 ].BgColor = new ThemeColorRef( null, 0 );
            colorIndexProps[ 3 ].BgGradient = ThemeGradient.DiagonalUp;
            colorIndexProps[ 3 ].BgGradientColor = new ThemeColorRef( Color.White, null );
            colorIndexProps[ 3 ].BorderColor = new ThemeColorRef( null, 0, 2 );
            colorIndexProps[ 3 ].BorderWidth = 2;
            colorIndexProps[ 3 ].Shape = ShapeType.RoundRectangle3;

            // Apply the property values to the ColorIndex sub classes
            int[] subClassIDArray = { 4, 5, 6, 7, 8, 9 };
            // Applies the four looks to the colour index subclasses 4 to 9.
            styleSet.GeneratePropertySet(subClassIDArray, colorIndexProps);

            // Subclasses are finalised only after the style set properties exist, and before the
            // current style is set.
            FinalizeSubClasses();

            // Set the default style
            CurStyleSet = 0;

            // Create the class array
            _classArray[(int)ThemeClassId.Window] = new AtlasWindowClass( this );
            // Each slot is indexed by ThemeClassId; a class left unset is never assigned here.
            _classArray[(int)ThemeClassId.Button] = new AtlasButtonClass( this );
            _classArray[(int)ThemeClassId.Edit] = new AtlasEditClass( this );
            _classArray[(int)ThemeClassId.Groupbox] = new AtlasGroupboxClass( this );
            _classArray[(int)ThemeClassId.Line] = new AtlasLineClass( this );
            _classArray[(int)ThemeClassId.Tab] = new AtlasTabControlClass( this );
            _classArray[(int)ThemeClassId.StateControl] = new AtlasStateControlClass( this);
            _classArray[(int)ThemeClassId.ComboBox] = new AtlasComboBoxClass( this );
            _classArray[(int)ThemeClassId.ScrollBar] = new AtlasScrollBarClass( this);
        }
    }
}
