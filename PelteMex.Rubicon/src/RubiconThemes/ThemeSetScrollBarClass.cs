using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    /// <summary>
    /// ScrollBar class of the Compass, Flat and Vivid themes; its single subclass keeps the base
    /// drawing.
    /// </summary>
    public abstract class ThemeSetScrollBarClass : ThemeScrollBarClass
    {
        protected ThemeSetScrollBarClass(Theme theme, ThemeSubClassGroup group) : base(theme)
        {
            AddSubClass(new DfltScrollBar(this, new ThemeSubClassId(group)));
        }

        private class DfltScrollBar : ThemedScrollBar
        {
            public DfltScrollBar(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Default ScrollBar", id)
            {
            }
        }
    }
}
