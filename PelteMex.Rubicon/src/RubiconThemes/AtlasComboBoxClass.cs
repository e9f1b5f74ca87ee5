/*
 * A combo box theme class that registers one subclass, WinComboBox, under the id (Rubicon, 0, 0)
 * with the display name "Windows Combo Box". The subclass adds nothing to ThemedComboBox.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasComboBoxClass : ThemeComboBoxClass
	{
		public AtlasComboBoxClass(Theme theme) : base(theme)
		{
			AddSubClass(new WinComboBox(this, new ThemeSubClassId(ThemeSubClassGroup.Rubicon, 0, 0)));
		}

		private class WinComboBox : ThemedComboBox
		{
			public WinComboBox(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Windows Combo Box", id)
			{
			}
		}
	}
}
