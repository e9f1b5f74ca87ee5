/*
 * Gives the Atlas theme's tab control class one subclass in the Wrapped group. Its drawing comes
 * entirely from ThemedTabControl under the name "Windows Tab Control".
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasTabControlClass : ThemeTabControlClass
	{
		public AtlasTabControlClass( Theme theme ) : base( theme ) {
			// Unlike the other Wrapped registrations in these classes, this id passes an extra 2
			// after the group.
			AddSubClass( new WinTabControl( this, new ThemeSubClassId( ThemeSubClassGroup.Wrapped, 2 ) ) );
		}

		//-------------------------------------------------------
		// Windows TabControl Class
		//-------------------------------------------------------
		private class WinTabControl : ThemedTabControl
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public WinTabControl( ThemeClass themeClass, ThemeSubClassId id ) : base( themeClass, "Windows Tab Control", id ) {
				// empty
			}
		}
	}
}
