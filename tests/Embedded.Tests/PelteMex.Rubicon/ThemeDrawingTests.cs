/*
 * Draws a button's themed background in the default theme with ThemePropHelperRenderer and checks
 * the fill colour of the normal state against a fixed value and against the disabled state.
 */
using System.Drawing;
using System.Linq;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconDrawing
{
	public class ThemeDrawingTests
	{
		/// <summary>
		/// The owner a ThemePropHelper needs; no prop is changed here, so it ignores updates.
		/// </summary>
		private class Themeable : IThemeable
		{
			public void ThemePropUpdated()
			{
			}
		}

		[Fact]
		public void AButtonsBackgroundIsDrawnInItsThemesColourForEachState()
		{
			var helper = new ThemePropHelper(new Themeable(), new BmsDfltTheme(null), ThemeClassType.Button,
				new ThemeSubClassId(ThemeSubClassGroup.PropertyGroup, 1, 0));
			var rect = new Rectangle(0, 0, 120, 60);

			var normal = ThemePropHelperRenderer.Draw(helper, rect, ControlState.Normal);
			// The first shape that has a fill, whether a path or a plain rectangle, is taken as
			// the background; it is expected to be opaque 79, 129, 189.
			var fill = normal.Select(s => (s as PathDrawShape)?.Fill ?? (s as RectDrawShape)?.Fill).First(f => f != null);
			Assert.Equal(Color.FromArgb(255, 79, 129, 189).ToArgb(), fill.Color.ToArgb());

			var disabled = ThemePropHelperRenderer.Draw(helper, rect, ControlState.Disabled);
			var disabledFill = disabled.Select(s => (s as PathDrawShape)?.Fill ?? (s as RectDrawShape)?.Fill).First(f => f != null);
			Assert.NotEqual(fill.Color.ToArgb(), disabledFill.Color.ToArgb());
		}
	}
}
