/*
 * A window theme class that registers one subclass, BlankWindow, under the id (Rubicon, 0, 0).
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using System.Drawing;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class AtlasWindowClass : ThemeWindowClass
	{
		public AtlasWindowClass(Theme theme) : base(theme)
		{
			AddSubClass(new BlankWindow(this, new ThemeSubClassId(ThemeSubClassGroup.Rubicon, 0, 0)));
		}

		private class BlankWindow : ThemedWindow
		{
			#region Constructors

			public BlankWindow(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Blank Window", id)
			{
			}
			#endregion

			/// <summary>
			/// Returns a new mainPart for every requested part and ignores which part is asked for,
			/// so each window part gets the same properties.
			/// </summary>
			protected override ThemePart CreatePart(ThemedWindowPart part)
			{
				return new mainPart(this);
			}

			private class mainPart : ThemePart
			{
				/// <summary>
				/// The part named "Frame": a flat white fill with no gradient, a null border
				/// colour, zero border width and a rectangular shape.
				/// </summary>
				public mainPart(ThemeSubClass subClass) : base(subClass, "Frame")
				{
					_prop.BgColor = new ThemeColorRef(Color.White);
					_prop.BgGradient = ThemeGradient.None;
					_prop.BorderColor = new ThemeColorRef(null);
					_prop.BorderWidth = 0;
					_prop.Shape = ShapeType.Rectangle;
				}
			}
		}
	}
}
