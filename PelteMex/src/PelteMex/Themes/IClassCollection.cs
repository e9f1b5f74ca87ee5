using System.Collections;

namespace PelteMex.Themes
{
    /// <summary>
    /// A theme's classes by type; a type the theme has no class for gives null.
    /// </summary>
    public interface IClassCollection : IEnumerable
    {
        int Count { get; }

        IThemeClass this[ThemeClassType themeClass] { get; }
    }
}
