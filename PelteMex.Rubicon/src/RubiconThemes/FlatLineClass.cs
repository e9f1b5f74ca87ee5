/*
 * Registers one default line subclass that adds only a name and an id and draws through
 * ThemedLine's inherited behaviour.
 */
using PelteMex.Rubicon;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Rubicon.Widgets;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class FlatLineClass : ThemeLineClass
    {
        public FlatLineClass(Theme theme) : base(theme)
        {
            // This is the only line variant, filed under standard default, index 0.
            AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.Standard, StandardSubClasses.Default, 0)));
        }


        class DfltLine : ThemedLine
        {
            public DfltLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Line", id) { }
        }

    }
}
