/*
 * A button theme class whose only change from its base is to set the base's _supportsStyleSet
 * flag.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasButtonClass : ThemeButtonClass
	{
		public AtlasButtonClass(Theme theme) : base(theme)
		{
			_supportsStyleSet = true;
		}
	}
}
