using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Vivid theme; its single subclass keeps the base drawing.
    /// </summary>
    public class VividScrollBarClass : ThemeScrollBarClass
    {
        public VividScrollBarClass(Theme theme) : base(theme)
        {
            AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup)));
        }

        private class DfltScrollBar : ThemedScrollBar
        {
            public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
            {
            }
        }
    }
}
