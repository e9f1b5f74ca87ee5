/*
 * Gives the Atlas theme's line class one subclass in the Wrapped group. Its drawing comes entirely
 * from ThemedLine; the nested class only supplies the display name "Line".
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasLineClass : ThemeLineClass
	{
		public AtlasLineClass( Theme theme ) : base( theme ) {
			// This is the only subclass the constructor registers.
			AddSubClass( new NornalLine( this, new ThemeSubClassId( ThemeSubClassGroup.Wrapped ) ) );
		}

		//-------------------------------------------------------
		// Normal Line Class
		//-------------------------------------------------------
		private class NornalLine : ThemedLine
		{
			//-------------------------------------------------------
			// Constructor
			//-------------------------------------------------------
			public NornalLine( ThemeClass themeClass, ThemeSubClassId id ) : base( themeClass, "Line", id ) {
				// empty
			}
		}
	}
}
