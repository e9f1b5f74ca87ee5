/*
 * Builds the "Compass Theme": the constructor gives it a fixed GUID, creates one "Default" style
 * set from a ten-color palette and four prop setups, and selects that set. It then creates the
 * tab, groupbox and check/radio prop objects and fills them through SetTabProps, SetGroupboxProps
 * and SetStateCtrlProps. Last, it asks AddThemeClass for one Compass class per control type and
 * stores each in _classArray by the enum's integer value. Every step is a virtual method called
 * from the base-chained constructor, so a derived theme's overrides run before the derived
 * constructor body and cannot rely on fields that body sets.
 */
#region Using Directives

using System;
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Rubicon.Themes;
using PelteMex.LWData;
using Common.Base.DataTypes;

#endregion

namespace PelteMex.Rubicon.RubiconThemes
{
	//-----------------------------------------------------------------------------
	//	class CompassTheme
	//
	//-----------------------------------------------------------------------------
	public class CompassTheme : Theme
	{
		//-----------------------------------------------------------------------------
		//	Protectd Functions

		protected virtual Guid GetThemeGuid() { return new Guid("C9A69CE8-1E87-4329-BA33-49C1421CA13A"); }

		//-----------------------------------------------------------------------------
		//	Public Properties

		//-----------------------------------------------------------------------------
		public override string FriendlyName { get { return "Compass Theme"; } }
		public override string FontFamily { get { return "Tahoma"; } }
		public override int FontSize { get { return 14; } }

		/// <summary>
		/// Evaluated on every read, so the theme becomes selectable or hidden as
		/// LWDataManager.IsPowerUser changes, without rebuilding the theme.
		/// </summary>
		public override bool UserAccessible { get { return LWDataManager.IsPowerUser; } }

		//-----------------------------------------------------------------------------
		//	Public Properties

		public ThemeProp TabProps;
		/// <summary>
		/// These prop fields stay null until the constructor creates them, and the Set*Props
		/// methods write into them, so no member may read them earlier.
		/// </summary>
		public ThemeProp TabSelectProps;
		public ThemeProp TabBackgroundProps;
		/// <summary>
		/// Corner radius for tabs, given the value 6 by SetTabProps.
		/// </summary>
		public int TabRadius;

		public ThemeProp GroupboxProps;
		public ThemeProp GroupboxBodyProps;
		/// <summary>
		/// Corner radius for group boxes, given the value 12 by SetGroupboxProps.
		/// </summary>
		public int GroupboxRadius;

		public ThemeProp CheckFrameProps;
		public ThemeProp CheckCheckProps;
		public ThemeProp RadioFrameProps;
		public ThemeProp RadioCheckProps;

		/// <summary>
		/// Corner radius for the check-box frame, given the value 3 by SetStateCtrlProps; radio
		/// frames have no separate radius field.
		/// </summary>
		public int CheckFrameRadius;

		//-----------------------------------------------------------------------------
		//	Creator

		public CompassTheme(Theme parentTheme) : base(parentTheme)
		{
			// A derived theme that overrides GetThemeGuid gets its own identity here without
			// changing the constructor.
			_uniqueID = GetThemeGuid();

			//	Create the Default StyleSet
			ThemeStyleSet defSS = new ThemeStyleSet(this, "Default", GetThemeColors());

			//	Add It!
			_styleSetList.Add(defSS);

			//	Fill out the Default StyleSet
			defSS.GeneratePropertySet(new int[] { 4, 5, 6, 7, 8, 9 }, GetThemePropSetup());

			// Runs only after GeneratePropertySet has filled the default style set, and before a
			// current style set is selected.
			FinalizeSubClasses();

			// Index 0 is the "Default" set, the only entry added to _styleSetList above.
			CurStyleSet = 0;

			//	Set Basic Tab Properties
			TabProps = new ThemeProp(this, null);
			// All three tab props are built with a null second argument and must exist before
			// SetTabProps, which assigns into them without null checks.
			TabSelectProps = new ThemeProp(this, null);
			TabBackgroundProps = new ThemeProp(this, null);

			// Runs after CurStyleSet is set, because SetTabProps reads Colors[2][0] directly
			// instead of storing a ThemeColorRef.
			SetTabProps();

			//	Set Groupbox Properties
			GroupboxProps = new ThemeProp(this, null);
			GroupboxBodyProps = new ThemeProp(this, null);
			// Runs only after both groupbox prop objects have been created.
			SetGroupboxProps();

			//	Set Check Box Properties
			CheckFrameProps = new ThemeProp(this, null);
			CheckCheckProps = new ThemeProp(this, null);
			RadioFrameProps = new ThemeProp(this, null);
			RadioCheckProps = new ThemeProp(this, null);

			// Runs only after all four state-control props have been created, because
			// SetStateCtrlProps writes into all four.
			SetStateCtrlProps();

			//	Create the Theme Classes.
			_classArray[(int)ThemeClassType.WINDOW] = AddThemeClass(ThemeClassType.WINDOW);
			// Each of the nine types handled by AddThemeClass is requested here, so none of these
			// slots receives the null fallback.
			_classArray[(int)ThemeClassType.BUTTON] = AddThemeClass(ThemeClassType.BUTTON);
			_classArray[(int)ThemeClassType.EDIT] = AddThemeClass(ThemeClassType.EDIT);
			_classArray[(int)ThemeClassType.GROUPBOX] = AddThemeClass(ThemeClassType.GROUPBOX);
			_classArray[(int)ThemeClassType.LINE] = AddThemeClass(ThemeClassType.LINE);
			_classArray[(int)ThemeClassType.TABCONTROL] = AddThemeClass(ThemeClassType.TABCONTROL);
			_classArray[(int)ThemeClassType.STATECONTROL] = AddThemeClass(ThemeClassType.STATECONTROL);
			_classArray[(int)ThemeClassType.COMBOBOX] = AddThemeClass(ThemeClassType.COMBOBOX);
			_classArray[(int)ThemeClassType.SCROLLBAR] = AddThemeClass(ThemeClassType.SCROLLBAR);
		}

		//-----------------------------------------------------------------------------
		protected virtual ThemeClass AddThemeClass(ThemeClassType type)
		{
			// Maps each control type to its Compass class and passes this theme to it; an
			// unhandled type returns null. A derived theme can override this to swap in its own
			// class for one type and keep the rest.
			if (type == ThemeClassType.WINDOW)
				return new CompassWindowClass(this);
			else if (type == ThemeClassType.BUTTON)
				return new CompassButtonClass(this);
			else if (type == ThemeClassType.EDIT)
				return new CompassEditClass(this);
			else if (type == ThemeClassType.GROUPBOX)
				return new CompassGroupboxClass(this);
			else if (type == ThemeClassType.LINE)
				return new CompassLineClass(this);
			else if (type == ThemeClassType.TABCONTROL)
				return new CompassTabControlClass(this);
			else if (type == ThemeClassType.STATECONTROL)
				return new CompassStateControlClass(this);
			else if (type == ThemeClassType.COMBOBOX)
				return new CompassComboBoxClass(this);
			else if (type == ThemeClassType.SCROLLBAR)
				return new CompassScrollBarClass(this);
			else
				return null;
		}

		//-----------------------------------------------------------------------------
		protected virtual void SetTabProps()
		{
			// Unselected tabs use a fixed opaque gray with darker gray text at size 12. The
			// gradient is None, so the gradient color is set equal to the background.
			TabProps.BgColor = Color.FromArgb(0xFF, 0x99, 0x99, 0x99);
			TabProps.BgGradient = ThemeGradient.None;
			TabProps.BgGradientColor = Color.FromArgb(0xFF, 0x99, 0x99, 0x99);
			TabProps.BorderColor = Color.Transparent;
			TabProps.BorderWidth = 0;
            TabProps.FontSize = 12;
            TabProps.FontColor = Color.FromArgb(0xFF, 0x55, 0x55, 0x55);
            TabProps.FontBgColor = Color.Transparent;
            TabProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None);

            // The selected tab and the tab strip background both read Colors[2][0] at
            // construction, so a selected tab is filled the same as the strip behind it. Only the
            // unselected tabs use the fixed gray.
            TabSelectProps.BgColor = Colors[2][0];
            TabSelectProps.BgGradient = ThemeGradient.None;
            TabSelectProps.BgGradientColor = Colors[2][0];
            TabSelectProps.BorderColor = Color.Transparent;
            TabSelectProps.BorderWidth = 0;
            TabSelectProps.FontSize = 12;
            TabSelectProps.FontColor = Color.FromArgb(0xFF, 0x55, 0x55, 0x55);
            TabSelectProps.FontBgColor = Color.Transparent;
            TabSelectProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None);

            TabBackgroundProps.BgColor = Colors[2][0];
            TabBackgroundProps.BorderColor = Color.Transparent;
            TabBackgroundProps.BorderWidth = 0;
            TabBackgroundProps.Shape = ShapeType.Rectangle;

            // Shared by all tabs, whether selected or not.
            TabRadius = 6;
        }

		//-----------------------------------------------------------------------------
		protected virtual void SetGroupboxProps()
		{
			// Group box header: a radial gradient between palette references (2,1) and (2,4). The
			// border and the caption text both use reference (1,0), so they always match.
			GroupboxProps.BgColor = new ThemeColorRef(null, 2, 1);
            GroupboxProps.BgGradient = ThemeGradient.RadialOutward;
            GroupboxProps.BgGradientColor = new ThemeColorRef(null, 2, 4);
            GroupboxProps.BorderColor = new ThemeColorRef(null, 1, 0);
            GroupboxProps.BorderWidth = 2;
            GroupboxProps.Shape = ShapeType.Rectangle;
            GroupboxProps.FontSize = 14;
            GroupboxProps.FontColor = new ThemeColorRef(null, 1, 0);
            GroupboxProps.FontBgColor = Color.Transparent;
            GroupboxProps.FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None);

            // The body differs from the header: it uses reference (0,0) with no gradient and a
            // fixed black 2-pixel border.
            GroupboxBodyProps.BgColor = new ThemeColorRef(null, 0, 0);
            GroupboxBodyProps.BgGradient = ThemeGradient.None;
            GroupboxBodyProps.BorderColor = Color.Black;
            GroupboxBodyProps.BorderWidth = 2;
            GroupboxBodyProps.Shape = ShapeType.Rectangle;

            GroupboxRadius = 12;
        }

		//-----------------------------------------------------------------------------
		protected virtual void SetStateCtrlProps()
		{
			// Check-box frame: a white BubbleUL shape with a 1-pixel border from reference (1,4),
			// the same border reference the radio frame uses.
			CheckFrameProps.Shape = ShapeType.BubbleUL;
			CheckFrameProps.BgGradient = ThemeGradient.None;
			CheckFrameProps.BgColor = Color.White;
			CheckFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
			CheckFrameProps.BorderWidth = 1;

			// The check mark sets only shape and colors. Border width and gradient are left at
			// whatever ThemeProp starts with.
			CheckCheckProps.Shape = ShapeType.CheckMark;
			CheckCheckProps.BgColor = Color.Green;
			CheckCheckProps.BorderColor = Color.Green;

			CheckFrameRadius = 3;
		
			// Radio frame: a hexagon with a white fill. The BgGradient of None set here is
			// replaced further down.
			RadioFrameProps.Shape = ShapeType.Hexagon;
			RadioFrameProps.BgGradient = ThemeGradient.None;
			RadioFrameProps.BgColor = Color.White;
			RadioFrameProps.BorderColor = new ThemeColorRef(null, 1, 4);
			RadioFrameProps.BorderWidth = 1;

			// The radio dot is also a hexagon, with fixed blue fill and border colors that do not
			// come from the palette.
			RadioCheckProps.Shape = ShapeType.Hexagon;
            RadioCheckProps.BorderColor = Color.FromArgb(0xFF, 21, 95, 147);
            RadioCheckProps.BgColor = Color.FromArgb(0xFF, 112, 190, 218);

            // This later assignment wins: the radio frame ends up with a vertical gradient from
            // white into the same dark blue used for the radio dot's border.
            RadioFrameProps.BgGradient = ThemeGradient.Vertical;
            RadioFrameProps.BgGradientColor = Color.FromArgb(0xFF, 21, 95, 147);

            RadioCheckProps.BorderWidth = 1;
		}

		//-----------------------------------------------------------------------------
		protected virtual ThemeColor[] GetThemeColors()
		{
			// The order matters. Entries 0 to 3 are backgrounds and text, and entries 4 to 9 are
			// Accent1 through Accent6. Those six positions are the same numbers, 4 through 9, that
			// the constructor passes to GeneratePropertySet.
			return new ThemeColor[] {
				new ThemeColor(AtlasThemeColor.Background1.ToString(), Color.FromArgb(255, 204, 204, 204)),
				new ThemeColor(AtlasThemeColor.Text1.ToString(),       Color.FromArgb(255, 0, 0, 0)),
				new ThemeColor(AtlasThemeColor.Background2.ToString(), Color.FromArgb(255, 255, 255, 204)),
				new ThemeColor(AtlasThemeColor.Text2.ToString(),       Color.FromArgb(255, 255, 255, 255)),

				new ThemeColor(AtlasThemeColor.Accent1.ToString(), Color.FromArgb(255, 255, 204, 102)),
				new ThemeColor(AtlasThemeColor.Accent2.ToString(), Color.FromArgb(255, 0, 150, 219)),
				new ThemeColor(AtlasThemeColor.Accent3.ToString(), Color.FromArgb(255, 72, 88, 139)),
				new ThemeColor(AtlasThemeColor.Accent4.ToString(), Color.FromArgb(255, 86, 190, 94)),
				new ThemeColor(AtlasThemeColor.Accent5.ToString(), Color.FromArgb(255, 178, 45, 45)),
				new ThemeColor(AtlasThemeColor.Accent6.ToString(), Color.FromArgb(255, 255, 255, 51))
			};
		}

		//-----------------------------------------------------------------------------
		protected virtual ThemePropSetup[] GetThemePropSetup()
		{
			// Four named setups, "Default", "Colored Fill", "White Face" and "Round". They differ
			// mainly in fill, border and shape (round rectangle, bubble, ellipse). Some values are
			// ThemeColorRef references and some are read directly from Colors. The constructor
			// evaluates this array after defSS is added to _styleSetList but before CurStyleSet is
			// set, so the direct Colors reads happen at that point.
			return new ThemePropSetup[] { new ThemePropSetup(this, null) { Name = "Default",
																			BgColor = new ThemeColorRef(null, 0, 1),
																			BgGradient = ThemeGradient.None,
																			BgGradientColor = new ThemeColorRef(null, 0, 3),
																			BorderColor = Color.Black,
																			BorderWidth = 1,
																			Shape = ShapeType.RoundRectangle,
																			BorderStyle = ThemeLineStyle.Solid,
                                                                            FontSize = 14,
                                                                            FontColor = Colors[1][0],
                                                                            FontBgColor = Color.Transparent,
                                                                            FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None) 	},
										  new ThemePropSetup(this, null) { Name = "Colored Fill",
																			BgColor = new ThemeColorRef(null, 0, 0),
																			BgGradient = ThemeGradient.None,
																			BgGradientColor = new ThemeColorRef(null, 0, 4),
																			BorderColor = new ThemeColorRef(null, 0, 7),
																			BorderWidth = 1,
																			Shape = ShapeType.BubbleUL,
																			BorderStyle = ThemeLineStyle.Solid,
                                                                            FontSize = 14,
                                                                            FontColor = Colors[3][5],
                                                                            FontBgColor = Color.Transparent,
                                                                            FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None)  },
										  new ThemePropSetup(this, null) { Name = "White Face",
																			BgColor = Color.White,
																			BgGradient = ThemeGradient.None,
																			BgGradientColor = Colors[0][0],
																			BorderColor = new ThemeColorRef(null, 0, 0),
																			BorderWidth = 2,
																			Shape = ShapeType.RoundRectangle,
																			BorderStyle = ThemeLineStyle.Solid,
                                                                            FontSize = 14,
                                                                            FontColor = Color.Black,
                                                                            FontBgColor = Color.Transparent,
                                                                            FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None)  },
										  new ThemePropSetup(this, null) { Name = "Round",
																			BgColor = Color.White,
																			BgGradient = ThemeGradient.None,
																			BgGradientColor = Colors[0][0],
																			BorderColor = new ThemeColorRef(null, 0, 0),
																			BorderWidth = 2,
																			Shape = ShapeType.Ellipse,
																			BorderStyle = ThemeLineStyle.Solid,
                                                                            FontSize = 14,
                                                                            FontColor = Colors[1][0],
                                                                            FontBgColor = Color.Transparent,
                                                                            FontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.None)  }   };
		}
	}
}

//-----------------------------------------------------------------------------
