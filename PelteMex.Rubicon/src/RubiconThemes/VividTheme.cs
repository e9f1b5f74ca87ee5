/*
 * Defines a theme whose constructor sets everything up in a fixed order. It creates one "Default"
 * style set from the ten colors of GetThemeColors, generates that set's properties from the four
 * setups of GetThemePropSetup, finalizes subclasses and selects style set 0. It then builds the
 * tab and check/radio property objects and fills _classArray with one class per control type. Each
 * step is a protected virtual method, so a derived theme can replace colors, setups, tab or
 * state-control props, or the class used for a control type. These virtuals run inside the base
 * constructor, so an override runs before the derived constructor's own body.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class VividTheme : Theme
    {
        /// <summary>
        /// Filled in by SetTabProps; TabRadius and FancyBorderWidth are set there too, and
        /// FancyBorderWidth is copied into FancyTabProps.BorderWidth.
        /// </summary>
        public ThemeProp FancyTabProps;
        public int TabRadius;
        public int FancyBorderWidth;
        /// <summary>
        /// These four props and CheckFrameRadius are set by SetStateCtrlProps once the constructor
        /// has created the prop objects.
        /// </summary>
        public ThemeProp CheckFrameProps;
        public ThemeProp CheckCheckProps;
        public ThemeProp RadioFrameProps;
        public ThemeProp RadioCheckProps;
        public int CheckFrameRadius;

        /// <summary>
        /// Gives the id that the constructor stores in _uniqueID; a derived theme overrides this to
        /// store a different Guid.
        /// </summary>
        protected virtual Guid GetThemeGuid()
        {
            return new Guid("F6236E89-AF54-4094-B953-7259CEE043CE");
        }
        public override string FriendlyName => "Vivid Theme";

        public override string FontFamily => "Tahoma";

        /// <summary>
        /// Same size as the font size of every setup in GetThemePropSetup; the fancy tab uses 12
        /// instead.
        /// </summary>
        public override int FontSize => 14;
        public VividTheme(Theme parentTheme )
            : base(parentTheme)
        {
            // The id is stored first, before any style set or class is built.
            _uniqueID = GetThemeGuid();
            // Only one style set is created, so CurStyleSet = 0 below selects it.
            ThemeStyleSet set = new ThemeStyleSet(this, "Default", GetThemeColors());
            _styleSetList.Add(set);
            // Indices 4 to 9 are the positions of Accent1 to Accent6 in the array returned by
            // GetThemeColors.
            int[] themePropIndexArray = new int[] {
                4,
                5,
                6,
                7,
                8,
                9
           };
            // The setups come from GetThemePropSetup; its Colors lookups are made while the set is
            // built.
            set.GeneratePropertySet(themePropIndexArray, GetThemePropSetup());
            FinalizeSubClasses();
            CurStyleSet = 0;

            // The prop objects must exist before SetTabProps and SetStateCtrlProps run, because
            // those methods only assign members and would throw NullReferenceException on a null
            // prop.
            FancyTabProps = new ThemeProp(this, null);
            SetTabProps();
            CheckFrameProps = new ThemeProp(this, null);
            CheckCheckProps = new ThemeProp(this, null);
            RadioFrameProps = new ThemeProp(this, null);
            RadioCheckProps = new ThemeProp(this, null);
            SetStateCtrlProps();

            // Each slot is indexed by the numeric value of its ThemeClassType, so lookups by type
            // cast the enum the same way.
            _classArray[(int)ThemeClassType.Window] = AddThemeClass(ThemeClassType.Window);
            _classArray[(int)ThemeClassType.Button] = AddThemeClass(ThemeClassType.Button);
            _classArray[(int)ThemeClassType.Edit] = AddThemeClass(ThemeClassType.Edit);
            _classArray[(int)ThemeClassType.Groupbox] = AddThemeClass(ThemeClassType.Groupbox);
            _classArray[(int)ThemeClassType.Line] = AddThemeClass(ThemeClassType.Line);
            _classArray[(int)ThemeClassType.Tab] = AddThemeClass(ThemeClassType.Tab);
            _classArray[(int)ThemeClassType.State] = AddThemeClass(ThemeClassType.State);
            _classArray[(int)ThemeClassType.Combo] = AddThemeClass(ThemeClassType.Combo);
            _classArray[(int)ThemeClassType.Scrollbar] = AddThemeClass(ThemeClassType.Scrollbar);
        }

        /// <summary>
        /// Returns null for any type other than the nine handled here; the constructor only passes
        /// those nine.
        /// </summary>
        protected virtual ThemeClass AddThemeClass(ThemeClassType type)
        {
            if (type == ThemeClassType.Window)
            {
                return new VividWindowClass(this);
            }
            if (type == ThemeClassType.Button)
            {
                return new VividButtonClass(this);
            }
            if (type == ThemeClassType.Edit)
            {
                return new VividEditClass(this);
            }
            if (type == ThemeClassType.Groupbox)
            {
                return new VividGroupboxClass(this);
            }
            if (type == ThemeClassType.Line)
            {
                return new VividLineClass(this);
            }
            if (type == ThemeClassType.Tab)
            {
                return new VividTabControlClass(this);
            }
            if (type == ThemeClassType.State)
            {
                return new VividStateControlClass(this);
            }
            if (type == ThemeClassType.Combo)
            {
                return new VividComboBoxClass(this);
            }
            if (type == ThemeClassType.Scrollbar)
            {
                return new VividScrollBarClass(this);
            }
            return null;
        }

        /// <summary>
        /// Sets the tab corner radius to 10 and the border to 14. The tab fill runs to the bottom
        /// between two entries of Colors, and the text is 12-point regular on a transparent
        /// background.
        /// </summary>
        protected virtual void SetTabProps()
        {
            TabRadius = 10;
            FancyBorderWidth = 14;
            FancyTabProps.BgColor = Colors[4][0];
            FancyTabProps.BgGradient = ThemeGradient.ToBottom;
            FancyTabProps.BgGradientColor = Colors[4][4];
            FancyTabProps.BorderColor = Colors[0][6];
            FancyTabProps.BorderWidth = FancyBorderWidth;
            FancyTabProps.FontSize = 12;
            FancyTabProps.FontColor = Colors[0][0];
            FancyTabProps.FontBgColor = Color.Transparent;
            FancyTabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);
        }
        /// <summary>
        /// The check frame and radio frame use the same color references and a border width of 2,
        /// and differ only in their gradient. The check and radio marks are set identically.
        /// </summary>
        protected virtual void SetStateCtrlProps()
        {
            CheckFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
            CheckFrameProps.BgGradient = ThemeGradient.Diag0a255;
            CheckFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            CheckFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
            CheckFrameProps.BorderWidth = 2;
            CheckCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
            CheckCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            CheckCheckProps.BorderWidth = 2;
            // Only the check frame gets a corner radius; the radio props have no radius value
            // here.
            CheckFrameRadius = 3;
            RadioFrameProps.BgColor = new ThemeColorRef(null, 9, 3);
            RadioFrameProps.BgGradient = ThemeGradient.Diag50a205;
            RadioFrameProps.BgGradientColor = new ThemeColorRef(null, 0, 0);
            RadioFrameProps.BorderColor = new ThemeColorRef(null, 9, 6);
            RadioFrameProps.BorderWidth = 2;
            RadioCheckProps.BgColor = new ThemeColorRef(null, 7, 0);
            RadioCheckProps.BorderColor = new ThemeColorRef(null, 1, 0);
            RadioCheckProps.BorderWidth = 2;
        }
        /// <summary>
        /// The order matters: the index array in the constructor and the ThemeColorRef column
        /// values elsewhere refer to entries by position. Each name comes from the matching
        /// AtlasThemeColor member.
        /// </summary>
        protected virtual ThemeColor[] GetThemeColors()
        {
            return new ThemeColor[] {
                new ThemeColor( AtlasThemeColor.Background1.ToString(), Color.FromArgb(0xff,0xff,0xff,0xff)),
                new ThemeColor( AtlasThemeColor.Text1.ToString(), Color.FromArgb(0xff,0,0,0)),
                new ThemeColor( AtlasThemeColor.Background2.ToString(), Color.FromArgb(0xff,0xe6,0xeb,0xf5)),
                new ThemeColor( AtlasThemeColor.Text2.ToString(), Color.FromArgb(0xff,0xff,0xff,0xff)),
                new ThemeColor( AtlasThemeColor.Accent1.ToString(), Color.FromArgb(0xff,0x6e,0x2d,0x5)),
                new ThemeColor( AtlasThemeColor.Accent2.ToString(), Color.FromArgb(0xff,0,0xaa,0x23)),
                new ThemeColor( AtlasThemeColor.Accent3.ToString(), Color.FromArgb(0xff,0,0x50,0x8c)),
                new ThemeColor( AtlasThemeColor.Accent4.ToString(), Color.FromArgb(0xff,0xe1,0x7d,0)),
                new ThemeColor( AtlasThemeColor.Accent5.ToString(), Color.FromArgb(0xff,0x8c,0xaa,0xff)),
                new ThemeColor( AtlasThemeColor.Accent6.ToString(), Color.FromArgb(0xff,0x3c,0x1e,0))
           };
        }

        /// <summary>
        /// Fills all four setups with shared defaults in the loop, then each entry overrides its
        /// name, fill, border and shape.
        /// </summary>
        protected virtual ThemePropSetup[] GetThemePropSetup()
        {
            ThemePropSetup[] setupArray = new ThemePropSetup[4];
            for (int i = 0; i < setupArray.Length; i++)
            {
                setupArray[i] = new ThemePropSetup(this, null)
                {
                    Shape = ShapeType.Rectangle,
                    BorderStyle = ThemeLineStyle.Solid,
                    FontSize = 14,
                    FontColor = Colors[1][0],
                    FontBgColor = Color.Transparent,
                    FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular)
                };
            }
            // Every setup below sets its own Shape, so each replaces the Rectangle default from
            // the loop.
            setupArray[0].Name = "Gradient Fill";
            setupArray[0].BgColor = Colors[0][0];
            setupArray[0].BgGradient = ThemeGradient.ToBottom;
            setupArray[0].BgGradientColor = new ThemeColorRef(null, 0, 1);
            setupArray[0].BorderColor = new ThemeColorRef(null, 0, 0);
            setupArray[0].BorderWidth = 3;
            setupArray[0].Shape = ShapeType.Round;

            setupArray[1].Name = "Colored Fill";
            setupArray[1].BgColor = new ThemeColorRef(null, 0, 0);
            setupArray[1].BgGradient = ThemeGradient.ToBottom;
            setupArray[1].BgGradientColor = new ThemeColorRef(null, 0, 4);
            setupArray[1].BorderColor = new ThemeColorRef(null, 0, 7);
            setupArray[1].BorderWidth = 1;
            setupArray[1].Shape = ShapeType.Round;
            // The only setup that replaces the loop's Colors[1][0] font color.
            setupArray[1].FontColor = Colors[0][0];

            setupArray[2].Name = "White Face";
            setupArray[2].BgColor = Colors[0][0];
            // Both gradient ends use Colors[0][0], so this fill shows a single color despite the
            // Vertical gradient. The same holds for setup 3.
            setupArray[2].BgGradient = ThemeGradient.Vertical;
            setupArray[2].BgGradientColor = Colors[0][0];
            setupArray[2].BorderColor = new ThemeColorRef(null, 0, 0);
            setupArray[2].BorderWidth = 3;
            setupArray[2].Shape = ShapeType.Round;

            setupArray[3].Name = "Round";
            setupArray[3].BgColor = Colors[0][0];
            setupArray[3].BgGradient = ThemeGradient.Vertical;
            setupArray[3].BgGradientColor = Colors[0][0];
            setupArray[3].BorderColor = new ThemeColorRef(null, 0, 0);
            setupArray[3].BorderWidth = 3;
            // Matches setup 2 except for the Circle shape.
            setupArray[3].Shape = ShapeType.Circle;
            return setupArray;
        }


    }
}
