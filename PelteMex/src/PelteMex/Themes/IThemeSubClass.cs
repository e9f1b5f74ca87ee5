using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Themes
{
    /// <summary>
    /// One look of a theme class. A prop attached to it takes the subclass's values wherever it
    /// sets none of its own.
    /// </summary>
    public interface IThemeSubClass
    {
        string Name { get; }

        ThemeIndexCollection<IThemePart> Parts { get; }

        void AttachProp(ThemeProp prop);

        int GetPartDimension(int partIdx, ThemePartDimension dim);

        Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props);

        TextFormatting GetTextFormatting(ThemeProp props);
    }
}
