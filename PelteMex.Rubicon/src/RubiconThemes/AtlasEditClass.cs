/*
 * An edit theme class that registers one subclass, UserEdit, under the id (Rubicon, 0, 0).
 * UserEdit sets its properties in its constructor to a white background with a black border one
 * unit wide.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasEditClass : ThemeEditClass
	{
		public AtlasEditClass(Theme theme) : base(theme)
		{
			AddSubClass(new UserEdit(this, new ThemeSubClassId(ThemeSubClassGroup.Rubicon, 0, 0)));
		}

		private class UserEdit : ThemeSubClass
		{
			public UserEdit(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "User Edit", id)
			{
				_prop.BgColor = Color.White;
				_prop.BorderColor = Color.Black;
				_prop.BorderWidth = 1;
			}
		}
	}
}
