using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Base of the subclasses for combo boxes: draws its prop's shape.
    /// </summary>
    public class ThemedComboBox : ThemeSubClass
    {
        public ThemedComboBox(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
        }
    }
}
