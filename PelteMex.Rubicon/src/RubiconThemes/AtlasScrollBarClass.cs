/*
 * A scroll bar theme class that registers one subclass, WinScrollBar, under the id (Rubicon, 0, 0)
 * with the display name "Windows ScrollBar". The subclass adds nothing to ThemedScrollBar.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasScrollBarClass : ThemeScrollBarClass
	{
		public AtlasScrollBarClass(Theme theme) : base(theme)
		{
			AddSubClass(new WinScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.Rubicon, 0, 0)));
		}

		private class WinScrollBar : ThemedScrollBar
		{
			public WinScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Windows ScrollBar", id)
			{
			}
		}
	}
}
