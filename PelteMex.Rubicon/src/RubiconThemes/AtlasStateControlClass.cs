/*
 * Supplies the Atlas look for check boxes and radio buttons. The class enables style sets and, in
 * CreatePart, maps the check frame, check, radio frame and radio parts to nested ThemePart types;
 * any other part kind goes to the base class. Its one Wrapped subclass creates only a Background
 * part, with transparent fill and border, and draws it in the Normal state whatever state it is
 * given. The check frame paints nothing but reports a thickness of 5, and the check part keeps the
 * base drawing. The radio frame paints a gray-outlined white circle, and the radio dot is dark
 * blue or light gray depending on state.
 */
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasStateControlClass : ThemeStateControlClass
	{
		public AtlasStateControlClass( Theme theme ) : base( theme ) {
			_supportsStyleSet = true;           // Allow user to select a style
			AddSubClass( new AtlasStateControl( this, new ThemeSubClassId( ThemeSubClassGroup.Wrapped ) ) );
		}

		//-------------------------------------------------------
		// Creates the appropriate part
		//-------------------------------------------------------
		protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart ) {

			// Each of the four cases returns a new part bound to this class. Every other part kind
			// falls back to whatever the base class creates.
			switch( themeStateControlClassPart )
			{
				case ThemeStateControlClassPart.CheckFrame:
					return new AtlasStateCheckFramePart( this );

				case ThemeStateControlClassPart.Check:
					return new AtlasStateCheckPart( this );

				case ThemeStateControlClassPart.RadioFrame:
					return new AtlasStateRadioFramePart( this );

				case ThemeStateControlClassPart.Radio:
					return new AtlasStateRadioPart( this );

				default:
					return base.CreatePart( themeStateControlClassPart );

			}	//	end of switch( part )
		}

		//-------------------------------------------------------
		// StateControl Class
		//-------------------------------------------------------
		private class AtlasStateControl : ThemedStateControl
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public AtlasStateControl( ThemeClass themeClass, ThemeSubClassId id ) : base( themeClass, "System Check Box", id ) {
			}

			//-------------------------------------------------------
			// Create Parts
			//-------------------------------------------------------
			protected override ThemePart CreatePart( ThemeStateControlClassPart themeStateControlClassPart ) {
				// Only Background gets a part here. Every other part kind returns null, so this
				// subclass creates no frame or mark parts of its own.
				if( themeStateControlClassPart == ThemeStateControlClassPart.Background ) {
					return new AtlasBackgroundPart( this );
				}

				return null;
			}

			/// <summary>
			/// Paints only Parts[0] and passes ControlState.Normal in place of the caller's state,
			/// so the background looks the same in every state.
			/// </summary>
			public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state ) {
				Parts[ 0 ].Draw( drawer, rect, props, ControlState.Normal );
			}

			//-------------------------------------------------------
			// Make a Part for Background
			//-------------------------------------------------------
			private class AtlasBackgroundPart : ThemePart
			{
				//-------------------------------------------------------
				// Constructor
				//-------------------------------------------------------
				public AtlasBackgroundPart( ThemeSubClass subClass ) : base( subClass, "SysCheckBackgroundPart" ) {

					// only to make our stuff the same as system border
					_prop.BgColor = Color.Transparent;
					// With both fill and border transparent, this part leaves whatever lies
					// beneath it showing.
					_prop.BorderColor = Color.Transparent;
				}
			}
		}

		//-------------------------------------------------------
		// Make a Part for Check Frame
		//-------------------------------------------------------
		private class AtlasStateCheckFramePart : ThemePart
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public AtlasStateCheckFramePart( ThemeClass themeClass ) : base( themeClass, "SysCheckFramePart" ) {
			}

			/// <summary>
			/// Empty override: the check frame is never painted, though GetPartThickness still
			/// reports a size for it.
			/// </summary>
			public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state ) {
			}

			/// <summary>
			/// Returns a fixed 5 on every call, independent of the rectangle, props or state.
			/// </summary>
			public override int GetPartThickness() {
				int thickness = 5;
				return thickness;
			}
		}

		//-------------------------------------------------------
		// Make a Part for Check
		//-------------------------------------------------------
		private class AtlasStateCheckPart : ThemePart
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public AtlasStateCheckPart( ThemeClass themeClass ) : base( themeClass, "SysCheckCheckPart" ) {
				// empty
			}
		}

		//-------------------------------------------------------
		// Make a Part for Radio Frame
		//-------------------------------------------------------
		private class AtlasStateRadioFramePart : ThemePart
		{
			/// <summary>
			/// Used as the outline pen's width and also as the inset of the filled inner ellipse.
			/// </summary>
			private int BorderWidth = 2;
			/// <summary>
			/// Returned by GetPartThickness; Draw does not use it.
			/// </summary>
			private int FrameThickness = 10;
			private Color FillColor = Color.White;
			private Color BorderColor = Color.Gray;
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public AtlasStateRadioFramePart( ThemeClass themeClass ) : base( themeClass, "SysRadioFramePart" ) {
				// empty
			}

			public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state ) {

				Rectangle outrect = rect;
				// Negative Inflate amounts shrink each side. With BorderWidth 2, a 20x20 rect at
				// (0,0) becomes a 16x16 rect at (2,2).
				Rectangle inrect = Rectangle.Inflate( outrect, -BorderWidth, -BorderWidth );

				// Neither props nor state is read, so the radio frame looks identical in every
				// control state.
				drawer.DrawEllipse( outrect, new Pen( BorderColor, BorderWidth, ThemeLineStyle.Normal ) );
				drawer.DrawEllipse( inrect, new Brush( FillColor ) );
			}

			public override int GetPartThickness() {
				return FrameThickness;
			}
		}

		//-------------------------------------------------------
		// Make a Part for Radio
		//-------------------------------------------------------
		private class AtlasStateRadioPart : ThemePart
		{
			//-------------------------------------------------------
			// attribute to draw in different state
			//-------------------------------------------------------
			private Color FillColor = Color.DarkBlue; 
			private Color DisabledColor = Color.LightGray;

			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public AtlasStateRadioPart( ThemeClass themeClass ) : base( themeClass, "SysRadioButtonPart" ) {
			}

			public override void Draw( ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state ) {

				// Playback, Highlighted and AppOn share the dark blue fill, and Inactive gets
				// light gray. Any other state, such as Normal, matches neither branch and draws
				// nothing.
				if( state == ControlState.Playback || state == ControlState.Highlighted || state == ControlState.AppOn ) {
					// The dot fills the whole rect it is given, with no inset.
					drawer.DrawEllipse( rect, new Brush( FillColor ) );
				}
				else if( state == ControlState.Inactive ) {
					drawer.DrawEllipse( rect, new Brush( DisabledColor ) );
				}
			}
		}
	}
}
