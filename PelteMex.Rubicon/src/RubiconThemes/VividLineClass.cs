/*
 * Line theme class for the vivid theme with one subclass, a nested ThemedLine named "Line" with id
 * (Default, 0, 0). VividTheme.AddThemeClass creates it.
 */
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class VividLineClass : ThemeLineClass
    {
        public VividLineClass(Theme theme)
          : base(theme, null)
        {
            AddSubClass(new DfltLine(this, new ThemeSubClassId(ThemeSubClassGroup.Default, 0, 0)));
        }

        private class DfltLine : ThemedLine
        {
            public DfltLine(ThemeClass themeClass, ThemeSubClassId id)
              : base(themeClass, "Line", id)
            {
            }
        }
    }
}
