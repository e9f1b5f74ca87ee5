using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the subclasses for buttons: draws its prop's shape.
    /// </summary>
    public class ThemedButton : ThemeSubClass
    {
        public ThemedButton(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
        }
    }
}
