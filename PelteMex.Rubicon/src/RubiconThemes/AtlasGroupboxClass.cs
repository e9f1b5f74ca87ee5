/*
 * Registers two group-box looks in the Wrapped subclass group. One keeps the base ThemedGroupbox
 * drawing. The other overrides Draw and DrawText with empty bodies, so a control using it gets
 * neither a border nor a caption.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasGroupboxClass : ThemeGroupboxClass
	{
		public AtlasGroupboxClass(Theme theme) : base(theme) {
			// This id passes only the Wrapped group. HiddenGroupbox below also passes 1 and 0,
			// which tells the two registrations apart.
			AddSubClass( new WinGroupbox( this, new ThemeSubClassId( ThemeSubClassGroup.Wrapped ) ) );
			AddSubClass( new HiddenGroupbox( this, new ThemeSubClassId(ThemeSubClassGroup.Wrapped, 1, 0)));
		}

		//-------------------------------------------------------
		// Windows Groupbox Class
		//-------------------------------------------------------
		private class WinGroupbox : ThemedGroupbox
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public WinGroupbox( ThemeClass themeClass, ThemeSubClassId id ) : base( themeClass, "Windows Group Box", id ) {
				// empty
			}
		}

		private class HiddenGroupbox : ThemedGroupbox {
			public HiddenGroupbox( ThemeClass themeClass, ThemeSubClassId id ) : base( themeClass, "Hidden Group Box", id ) {
				// empty
			}

			/// <summary>
			/// Empty override: no frame is painted, whatever props or state are passed in.
			/// </summary>
			public override void Draw( Drawing.Shapes.ShapeDrawer drawer, System.Drawing.Rectangle rect, ThemeProp props, Core.ControlState state ) {
				// Do not draw a Group Box border
			}

			/// <summary>
			/// Empty override: the text argument is ignored and no caption is drawn.
			/// </summary>
			public override void DrawText( Drawing.Shapes.ShapeDrawer drawer, System.Drawing.Rectangle rect, ThemeProp props, Core.ControlState state, string text ) {
				// The Group Box should not have text.
			}
		}
	}
}
