using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the subclasses for group boxes: draws its prop's shape.
    /// </summary>
    public class ThemedGroupbox : ThemeSubClass
    {
        public ThemedGroupbox(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
        }
    }
}
