/*
 * Defines a theme that builds a default style set from a fixed palette and four property setups.
 * It then fills the public ThemeProp and radius fields that its drawing classes read, and creates
 * one drawing class per control type through AddThemeClass. The constructor's order matters: the
 * props exist before the classes because class constructors such as the group box one copy
 * references to them. Each helper the constructor calls from here is protected virtual, so a
 * derived theme can change the id, palette, setups, props or classes by overriding a single
 * method.
 */
using PelteMex.LWData;
using PelteMex.Rubicon;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class FlatTheme : Theme
    {
        protected virtual Guid GetThemeGuid()
        {
            // The constructor assigns this to _uniqueID before anything else; a derived theme
            // overrides it to get its own id.
            return new Guid("FA8ED766-6BE5-4478-9AE7-C16470A569B0");
        }


        public override string FriendlyName
        {
            get { return "Flat Theme"; }
        }

        public override string FontFamily
        {
            get { return "Verdana"; }
        }

        /// <summary>
        /// The theme font size of 14 matches the FontSize given below to the tabs, the group box
        /// title and every setup.
        /// </summary>
        public override int FontSize
        {
            get { return 14; }
        }

        /// <summary>
        /// Whether the theme is offered follows LWDataManager's power-user flag at the moment this
        /// is read.
        /// </summary>
        public override bool UserAccessible
        {
            get { return LWDataManager.IsPowerUser; }
        }

        /// <summary>
        /// These public fields are filled by the Set methods during construction and read directly
        /// by the drawing classes. For instance, the group box class reads GroupboxProps,
        /// GroupboxBodyProps and GroupboxRadius through a cast to FlatTheme.
        /// </summary>
        public ThemeProp TabProps;
        public ThemeProp TabSelectProps;
        public ThemeProp TabBackgroundProps;
        public ThemeProp TabNoBackgroundProps;
        public int TabRadius;

        public ThemeProp GroupboxProps;
        public ThemeProp GroupboxBodyProps;
        public int GroupboxRadius;

        public ThemeProp CheckFrameProps;
        public ThemeProp CheckCheckProps;
        public ThemeProp RadioFrameProps;
        public ThemeProp RadioCheckProps;
        public int CheckFrameRadius;

        public FlatTheme(Theme parentTheme) : base(parentTheme)
        {
            _uniqueID = GetThemeGuid();

            //Create the Default Style Set
            ThemeStyleSet defaultStyleSet = new ThemeStyleSet(this, "Default", GetThemeColors());
            _styleSetList.Add(defaultStyleSet);

            int[] propertyIds = { 4, 5, 6, 7, 8, 9 };


            // The four setups from GetThemePropSetup are combined with the six ids above to build
            // the default set's properties.
            defaultStyleSet.GeneratePropertySet(propertyIds, GetThemePropSetup());

            //Finalize everything
            FinalizeSubClasses();

            //By default, we're on the first Style Set.
            CurStyleSet = 0;


            // The props are created and filled before any theme class, because class constructors
            // such as the group box one copy these references; creating the classes first would
            // hand them null. The Set methods are virtual, so an override runs before a derived
            // theme's own constructor body and must not depend on fields set there.
            TabProps = new ThemeProp(this);
            TabSelectProps = new ThemeProp(this);
            TabBackgroundProps = new ThemeProp(this);
            TabNoBackgroundProps = new ThemeProp(this);
            SetTabProps();

            GroupboxProps = new ThemeProp(this);
            GroupboxBodyProps = new ThemeProp(this);
            SetGroupboxProps();

            CheckFrameProps = new ThemeProp(this);
            CheckCheckProps = new ThemeProp(this);
            RadioFrameProps = new ThemeProp(this);
            RadioCheckProps = new ThemeProp(this);
            SetStateCtrlProps();

            // Each slot is indexed by its enum value and filled from AddThemeClass. The nine types
            // requested here each have a case there.
            _classArray[(int)ThemeClassType.Window] = AddThemeClass(ThemeClassType.Window);
            _classArray[(int)ThemeClassType.Button] = AddThemeClass(ThemeClassType.Button);
            _classArray[(int)ThemeClassType.TextBox] = AddThemeClass(ThemeClassType.TextBox);

            _classArray[(int)ThemeClassType.GroupBox] = AddThemeClass(ThemeClassType.GroupBox);
            _classArray[(int)ThemeClassType.Line] = AddThemeClass(ThemeClassType.Line);
            _classArray[(int)ThemeClassType.TabControl] = AddThemeClass(ThemeClassType.TabControl);
            _classArray[(int)ThemeClassType.StateControl] = AddThemeClass(ThemeClassType.StateControl);
            _classArray[(int)ThemeClassType.ComboBox] = AddThemeClass(ThemeClassType.ComboBox);
            _classArray[(int)ThemeClassType.ScrollBar] = AddThemeClass(ThemeClassType.ScrollBar);
        }

        /// <summary>
        /// Maps a control type to its flat drawing class, and any type without a case yields null.
        /// Overriding this lets a derived theme swap out individual classes.
        /// </summary>
        protected virtual ThemeClass AddThemeClass(ThemeClassType type)
        {
            switch (type)
            {
                case ThemeClassType.Window:
                    return new FlatWindowClass(this);

                case ThemeClassType.Button:
                    return new FlatButtonClass(this);

                case ThemeClassType.TextBox:
                    return new FlatEditClass(this);

                case ThemeClassType.GroupBox:
                    return new FlatGroupboxClass(this);

                case ThemeClassType.Line:
                    return new FlatLineClass(this);

                case ThemeClassType.TabControl:
                    return new FlatTabControlClass(this);

                case ThemeClassType.StateControl:
                    return new FlatStateControlClass(this);

                case ThemeClassType.ComboBox:
                    return new FlatComboBoxClass(this);

                case ThemeClassType.ScrollBar:
                    return new FlatScrollBarClass(this);

                default:
                    return null;
            }
        }

        protected virtual void SetTabProps()
        {
            // Tab fills use literal colors rather than palette references, so a different style
            // set leaves them unchanged. Start and gradient colors are equal, so the horizontal
            // gradient shows one uniform color. This value equals the Accent2 entry in
            // GetThemeColors only as a literal.
            TabProps.BgColor = Color.FromArgb(255, 255, 204, 51);
            TabProps.BgGradient = ThemeGradient.Horizontal;
            TabProps.BgGradientColor = Color.FromArgb(255, 255, 204, 51);
            TabProps.BorderColor = Color.Transparent;
            TabProps.BorderWidth = 0;
            TabProps.FontSize = 14;
            TabProps.FontColor = Color.Black;
            TabProps.FontBgColor = Color.Transparent;
            TabProps.FontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;

            // The selected tab differs from the normal tab only in its fill colors.
            TabSelectProps.BgColor = Color.FromArgb(255, 255, 255, 204);
            TabSelectProps.BgGradient = ThemeGradient.Horizontal;
            TabSelectProps.BgGradientColor = Color.FromArgb(255, 255, 255, 204);
            TabSelectProps.BorderColor = Color.Transparent;
            TabSelectProps.BorderWidth = 0;
            TabSelectProps.FontSize = 14;
            TabSelectProps.FontColor = Color.Black;
            TabSelectProps.FontBgColor = Color.Transparent;
            TabSelectProps.FontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;

            // The background variants carry no font settings. The no-background variant has a
            // transparent fill and a zero-width transparent border.
            TabBackgroundProps.BgColor = Color.FromArgb(255, 255, 255, 204);
            TabBackgroundProps.BorderColor = Color.Transparent;
            TabBackgroundProps.BorderWidth = 0;
            TabBackgroundProps.Shape = ShapeType.Rectangle;

            TabNoBackgroundProps.BgColor = Color.Transparent;
            TabNoBackgroundProps.BorderColor = Color.Transparent;
            TabNoBackgroundProps.BorderWidth = 0;
            TabNoBackgroundProps.Shape = ShapeType.Rectangle;

            TabRadius = 0;
        }

        protected virtual void SetGroupboxProps()
        {
            // Group box colors are palette references chosen by color set and index, and only the
            // body border is a literal black. Font size 14 gives DfltGroupbox a 35-pixel title
            // strip. The body border width sets the title overlap, and the title border width sets
            // the container's minimum side inset.
            GroupboxProps.BgColor = new ThemeColorRef(colorSetIndex: 2, colorIndex: 1);
            GroupboxProps.BgGradient = ThemeGradient.Horizontal;
            GroupboxProps.BgGradientColor = new ThemeColorRef(colorSetIndex: 2, colorIndex: 4);
            GroupboxProps.BorderColor = new ThemeColorRef(colorSetIndex: 1, colorIndex: 0);
            GroupboxProps.BorderWidth = 2;
            GroupboxProps.Shape = ShapeType.Rectangle;

            GroupboxProps.FontSize = 14;
            GroupboxProps.FontColor = new ThemeColorRef(colorSetIndex: 1, colorIndex: 0);
            GroupboxProps.FontBgColor = Color.Transparent;
            GroupboxProps.FontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;

            GroupboxBodyProps.BgColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 0);
            GroupboxBodyProps.BgGradient = ThemeGradient.Horizontal;
            GroupboxBodyProps.BorderColor = Color.Black;
            GroupboxBodyProps.BorderWidth = 2;
            GroupboxBodyProps.Shape = ShapeType.Rectangle;

            // A zero radius means DfltGroupbox.DrawText adds no side inset, and GetRect falls back
            // to the border width for its side margins.
            GroupboxRadius = 0;
        }

        protected virtual void SetStateCtrlProps()
        {
            // The check frame has a zero border width, while the radio frame below uses 1.
            CheckFrameProps.Shape = ShapeType.Rectangle;
            CheckFrameProps.BgGradient = ThemeGradient.Horizontal;
            CheckFrameProps.BgColor = Color.White;
            CheckFrameProps.BorderColor = new ThemeColorRef(colorSetIndex: 1, colorIndex: 4);
            CheckFrameProps.BorderWidth = 0;

            // Check mark and radio dot properties not assigned here keep whatever a new ThemeProp
            // holds.
            CheckCheckProps.Shape = ShapeType.Checkmark;
            CheckCheckProps.BgColor = Color.Green;
            CheckCheckProps.BorderColor = Color.Green;

            CheckFrameRadius = 0;

            RadioFrameProps.Shape = ShapeType.Ellipse;
            RadioFrameProps.BgGradient = ThemeGradient.Horizontal;
            RadioFrameProps.BgColor = Color.White;
            RadioFrameProps.BorderColor = new ThemeColorRef(colorSetIndex: 1, colorIndex: 4);
            RadioFrameProps.BorderWidth = 1;

            RadioCheckProps.Shape = ShapeType.Ellipse;
            // Radio dot colors are literals. The fill equals the Accent5 value in GetThemeColors,
            // and because both gradient colors match, the fill is uniform.
            RadioCheckProps.BorderColor = Color.FromArgb(255, 21, 95, 147);
            RadioCheckProps.BgColor = Color.FromArgb(255, 51, 153, 255);
            RadioCheckProps.BgGradient = ThemeGradient.Horizontal;
            RadioCheckProps.BgGradientColor = Color.FromArgb(255, 51, 153, 255);
        }

        protected virtual ThemeColor[] GetThemeColors()
        {
            // There are ten entries, each named by an AtlasThemeColor member's string and given a
            // fully opaque color. The array becomes the default style set's colors in the
            // constructor.
            return new ThemeColor[] {
                new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255,51,51,51)),
                new ThemeColor(AtlasThemeColor.Text1.ToString(), Color.FromArgb(255,0,0,0)),
                new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255,153,153,153)),
                new ThemeColor(AtlasThemeColor.Text2.ToString(), Color.FromArgb(255,255,255,255)),
                new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255,221,26,31)),
                new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255,255,204,51)),
                new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255,247,255,35)),
                new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255,29,180,21)),
                new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255,51,153,255)),
                new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255,255,35,147))
            };
        }

        protected virtual ThemePropSetup[] GetThemePropSetup()
        {
            // Builds the four named setups passed to GeneratePropertySet. The loop gives each one
            // the shared rectangle shape, normal border line, font size 14 and font settings, and
            // the assignments after it override these per setup.
            ThemePropSetup[] setups = new ThemePropSetup[4];

            for (int i = 0; i < setups.Length; ++i)
            {
                setups[i] = new ThemePropSetup(this);

                setups[i].Shape = ShapeType.Rectangle;
                setups[i].BorderStyle = ThemeLineStyle.Normal;

                setups[i].FontSize = 14;
                setups[i].FontColor = Colors[1][0];
                setups[i].FontBgColor = Color.Transparent;
                setups[i].FontStyle = Common.Base.DataTypes.AtomFontStyle.Normal;
            }

            setups[0].Name = "Default";
            setups[0].BgColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 1);
            setups[0].BgGradient = ThemeGradient.Horizontal;
            setups[0].BgGradientColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 3);
            setups[0].BorderColor = Color.Black;
            setups[0].BorderWidth = 0;
            setups[0].Shape = ShapeType.Rectangle;

            setups[1].Name = "Colored Fill";
            setups[1].BgColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 0);
            setups[1].BgGradient = ThemeGradient.Horizontal;
            setups[1].BgGradientColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 4);
            setups[1].BorderColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 7);
            setups[1].BorderWidth = 0;
            setups[1].Shape = ShapeType.Rectangle;
            // Colored Fill replaces the shared font color with a different Colors entry.
            setups[1].FontColor = Colors[3][5];

            setups[2].Name = "White Face";
            setups[2].BgColor = Color.White;
            setups[2].BgGradient = ThemeGradient.Horizontal;
            setups[2].BgGradientColor = Colors[0][0];
            setups[2].BorderColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 0);
            setups[2].BorderWidth = 2;
            setups[2].Shape = ShapeType.Rectangle;
            setups[2].FontColor = Color.Black;

            // Round repeats White Face's fill, gradient and border, and differs only in its
            // RoundRect shape.
            setups[3].Name = "Round";
            setups[3].BgColor = Color.White;
            setups[3].BgGradient = ThemeGradient.Horizontal;
            setups[3].BgGradientColor = Colors[0][0];
            setups[3].BorderColor = new ThemeColorRef(colorSetIndex: 0, colorIndex: 0);
            setups[3].BorderWidth = 2;
            setups[3].Shape = ShapeType.RoundRect;
            setups[2].FontColor = Color.Black;

            return setups;
        }

    }
}
