using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the subclasses for scroll bars: draws its prop's shape.
    /// </summary>
    public class ThemedScrollBar : ThemeSubClass
    {
        public ThemedScrollBar(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
        }
    }
}
