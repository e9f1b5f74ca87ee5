/*
 * Checks how a ThemePropHelper on the default theme resolves its values. Unset props come from the
 * subclass and then the class default. A value that is set overrides them and tells the owning
 * atom once. A saved prop written with older names loads into the current enum members and
 * subclass group.
 */
using System.Xml;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconThemes
{
	public class ThemeTests
	{
		// The atom that owns a prop; it counts the times it is told its looks changed.
		private class Themeable : IThemeable
		{
			public int Updates;
			public void ThemePropUpdated() => Updates++;
		}

		[Fact]
		public void AnUnsetValueFallsBackToTheSubclassAndThenTheClassDefault()
		{
			var atom = new Themeable();
			// The theme has no text box under the System id, so the class's default one answers.
			var helper = new ThemePropHelper(atom, new BmsDfltTheme(null), ThemeClassType.TextBox,
				new ThemeSubClassId(ThemeSubClassGroup.System));

			Assert.Equal("Default Text Box", helper.SubClassId.SubClass.Name);
			Assert.Equal(16, (int)helper.FontSize);
			Assert.Equal("Verdana", (string)helper.FontFamily);

			// The set value wins over the default and calls the owner back exactly once.
			helper.FontSize = 20;
			Assert.Equal(20, (int)helper.FontSize);
			Assert.Equal(1, atom.Updates);

			// After the subclass changes, the size reads 16 again, so the 20 set above is not
			// carried over.
			helper.SubClassId = new ThemeSubClassId(ThemeSubClassGroup.Wrapped);
			Assert.Equal(16, (int)helper.FontSize);
		}

		[Fact]
		public void OlderNamesInASavedPropLoadAsTheSameMembers()
		{
			var theme = new BmsDfltTheme(null);
			var helper = new ThemePropHelper(new Themeable(), theme, ThemeClassType.EDIT,
				new ThemeSubClassId(ThemeSubClassGroup.System));
			var doc = new XmlDocument();
			// Oval, Normal and DefaultGroup are the older spellings; the assertions expect Circle,
			// Solid and Default after loading.
			doc.LoadXml("<ThemeProp><Id Group=\"DefaultGroup\" Subgroup=\"0\" Id=\"0\"/><Shape Value=\"Oval\"/>" +
				"<BorderStyle Value=\"Normal\"/></ThemeProp>");

			helper.Load(doc.DocumentElement);

			Assert.Equal(ShapeType.Circle, helper.Shape.CurVal);
			Assert.Equal(ThemeLineStyle.Solid, helper.BorderStyle.CurVal);
			Assert.Equal(ThemeSubClassGroup.Default, helper.SubClassId.SubClassId.Group);
			// EDIT and Edit are expected to reach the very same class object in the theme.
			Assert.Same(theme.Classes[ThemeClassType.TextBox], theme.Classes[ThemeClassType.Edit]);
		}
	}
}
