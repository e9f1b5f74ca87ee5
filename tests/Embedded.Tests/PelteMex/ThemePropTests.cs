/*
 * Tests ThemeProp inheritance and the loading of saved values. A property not set on an object is
 * taken from the parent ThemeProp passed to its constructor, and failing that from the built-in
 * default. Saved values written with older names still load as the current enum members.
 */
using System.Drawing;
using System.Xml;
using PelteMex.Themes;
using Xunit;

namespace Embedded.Tests.PelteMexThemes
{
	public class ThemePropTests
	{
		[Fact]
		public void AnUnsetValueFallsBackToTheParentAndThenToTheClassDefault()
		{
			var classDefaults = new ThemeProp(null) { FontSize = 14, BgColor = Color.Navy };
			var subClass = new ThemeProp(null, classDefaults) { BgColor = Color.White };
			var atom = new ThemeProp(null, subClass);

			Assert.Equal(14, (int)atom.FontSize);
			// FontFamily is set nowhere in the chain, so the built-in default comes back.
			Assert.Equal("Verdana", (string)atom.FontFamily);
			Assert.Equal(Color.White, atom.BgColor.CurVal);

			atom.BgColor = Color.Red;
			// GetBgColor on the parent returns the child's own value when a child is given, and
			// the parent's own value when given null.
			Assert.Equal(Color.Red, subClass.GetBgColor(atom));
			Assert.Equal(Color.White, subClass.GetBgColor(null));

			// Assigning an empty ThemeColorRef clears the set value, so the colour falls back to
			// the parent again.
			atom.BgColor = new ThemeColorRef();
			Assert.Equal(Color.White, atom.BgColor.CurVal);
		}

		[Fact]
		public void OlderNamesInSavedValuesLoadAsTheSameMembers()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<ThemeProp><Shape Value=\"Oval\"/><Id Group=\"DefaultGroup\" Subgroup=\"2\" Id=\"1\"/></ThemeProp>");
			var shape = new ThemeEnumRef<ShapeType>(null, ShapeType.Rectangle);
			var id = new ThemeSubClassIdRef();

			shape.Load(doc.DocumentElement.SelectSingleNode("Shape").CreateNavigator());
			id.Load(doc.DocumentElement.SelectSingleNode("Id").CreateNavigator());

			// The saved name Oval loads as Circle, and the group name DefaultGroup loads as
			// ThemeSubClassGroup.Default.
			Assert.Equal(ShapeType.Circle, shape.SetVal);
			Assert.Equal(new ThemeSubClassId(ThemeSubClassGroup.Default, 2, 1), id.SubClassId);
		}
	}
}
