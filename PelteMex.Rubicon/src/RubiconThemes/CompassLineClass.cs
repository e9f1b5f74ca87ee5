using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// Line class of the Compass theme; its single subclass keeps the base drawing.
    /// </summary>
    public class CompassLineClass : ThemeLineClass
    {
        public CompassLineClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
        }

        private class DfltLine : ThemedLine
        {
            public DfltLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Line", id)
            {
            }
        }
    }
}
