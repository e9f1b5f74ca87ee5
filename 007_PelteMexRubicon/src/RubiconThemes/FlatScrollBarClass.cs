using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Flat theme; its single subclass keeps the base drawing.
    /// </summary>
    public class FlatScrollBarClass : ThemeScrollBarClass
    {
        public FlatScrollBarClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.Standard)));
        }

        private class DfltScrollBar : ThemedScrollBar
        {
            public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
            {
            }
        }
    }
}
