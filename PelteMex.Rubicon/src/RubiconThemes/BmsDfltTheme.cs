/*
 * Builds a complete theme in its constructor: a "Default" style set from a ten colour palette,
 * property sets generated from four button setups, and one class object for each control type.
 * Derived themes override GetThemeGuid, GetThemeColors and GetThemePropSetup. The constructor
 * calls these virtuals, so an override runs before its own class's constructor body and must not
 * depend on fields that body sets.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// The app's default theme: a ten colour palette, one style set with four button looks, the
    /// default classes for pages, buttons, text boxes, combo boxes and scroll bars, and the
    /// standard group box, line, tab and check box classes. Derived themes change the palette.
    /// </summary>
    public class BmsDfltTheme : Theme
    {
        protected virtual Guid GetThemeGuid()
        {
            return new Guid("B1B98A39-83A3-43B1-B752-0794FF071CF2");
        }

        public override string FriendlyName
        {
            get { return "Default Theme"; }
        }

        public BmsDfltTheme(Theme parentTheme) : base(parentTheme)
        {
            // A virtual call from the constructor, so a derived theme's id is in place before the
            // style set is built.
            _uniqueID = GetThemeGuid();

            ThemeStyleSet styleSet = new ThemeStyleSet(this, "Default", GetThemeColors());
            _styleSetList.Add(styleSet);
            // Positions 4 to 9 are Accent1 to Accent6 in GetThemeColors' list. They go in together
            // with the four button setups, so an override of GetThemeColors must keep that order.
            styleSet.GeneratePropertySet(new int[] { 4, 5, 6, 7, 8, 9 }, GetThemePropSetup());

            FinalizeSubClasses();
            // Selects the only style set added above.
            CurStyleSet = 0;

            // Slots are indexed by ThemeClassType. Window, button, edit, combo box and scroll bar
            // take this theme's default classes; group box, line, tab and state control take the
            // shared Atlas classes.
            _classArray[(int)ThemeClassType.Window] = new BmsDfltWindowClass(this);
            _classArray[(int)ThemeClassType.Button] = new BmsDfltButtonClass(this);
            _classArray[(int)ThemeClassType.Edit] = new BmsDfltEditClass(this);
            _classArray[(int)ThemeClassType.Groupbox] = new AtlasGroupboxClass(this);
            _classArray[(int)ThemeClassType.Line] = new AtlasLineClass(this);
            _classArray[(int)ThemeClassType.Tab] = new AtlasTabControlClass(this);
            _classArray[(int)ThemeClassType.StateControl] = new AtlasStateControlClass(this);
            _classArray[(int)ThemeClassType.ComboBox] = new BmsDfltComboBoxClass(this);
            _classArray[(int)ThemeClassType.ScrollBar] = new BmsDfltScrollBarClass(this);
        }

        /// <summary>
        /// Background and text pairs first, then Accent1 to Accent6; pages fill with the first
        /// colour and text box borders take the second.
        /// </summary>
        protected virtual ThemeColor[] GetThemeColors()
        {
            return new ThemeColor[] {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 255, 255, 255)),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255, 0, 0, 0)),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 238, 236, 225)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255, 31, 73, 125)),
                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 79, 129, 189)),
                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 192, 80, 77)),
                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 155, 187, 89)),
                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 128, 100, 162)),
                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 75, 172, 198)),
                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 247, 150, 70))
            };
        }

        protected virtual ThemePropSetup[] GetThemePropSetup()
        {
            // Every setup starts as a round rectangle with a normal border. Only setups 1 and 3
            // change the shape below.
            ThemePropSetup[] setups = new ThemePropSetup[4];
            for (int i = 0; i < setups.Length; i++)
            {
                setups[i] = new ThemePropSetup(this);
                setups[i].Shape = ShapeType.RoundRectangle;
                setups[i].BorderStyle = ThemeLineStyle.Normal;
            }

            setups[0].Name = "Standard Button";
            // Standard Button is the only setup with a fixed white fill and no palette fill.
            setups[0].BgColor = new ThemeColorRef(Color.White, null);
            setups[0].BgGradient = ThemeGradient.None;
            setups[0].BorderColor = new ThemeColorRef(null, 4);
            setups[0].BorderWidth = 2;

            setups[1].Name = "Colored Fill";
            setups[1].BgColor = new ThemeColorRef(null, 0);
            setups[1].BgGradient = ThemeGradient.None;
            setups[1].BorderColor = new ThemeColorRef(null, 0, 5);
            setups[1].BorderWidth = 1;
            // Colored Fill is the only plain rectangle among the four setups.
            setups[1].Shape = ShapeType.Rectangle;

            setups[2].Name = "Gradient Fill 1";
            setups[2].BgColor = new ThemeColorRef(null, 0);
            setups[2].BgGradient = ThemeGradient.LeftDiagonal;
            setups[2].BgGradientColor = new ThemeColorRef(null, 0, 5);
            // Gradient Fill 1 has the widest border, 3, and a fixed white border colour.
            setups[2].BorderColor = new ThemeColorRef(Color.White, null);
            setups[2].BorderWidth = 3;

            setups[3].Name = "Gradient Fill 2";
            setups[3].BgColor = new ThemeColorRef(null, 0);
            setups[3].BgGradient = ThemeGradient.DiagonalUp;
            setups[3].BgGradientColor = new ThemeColorRef(Color.White, null);
            setups[3].BorderColor = new ThemeColorRef(null, 0, 2);
            setups[3].BorderWidth = 2;
            // Gradient Fill 2 is the only setup with the RoundRectangle3 shape.
            setups[3].Shape = ShapeType.RoundRectangle3;

            return setups;
        }
    }
}
