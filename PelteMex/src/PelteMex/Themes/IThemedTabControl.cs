using System.Drawing;

namespace PelteMex.Themes
{
    /// <summary>
    /// A tab control subclass that works out the client area of a tab itself.
    /// </summary>
    public interface IThemedTabControl
    {
        Rectangle GetTabClientRect(Rectangle tabRect, bool isActive);
    }
}
