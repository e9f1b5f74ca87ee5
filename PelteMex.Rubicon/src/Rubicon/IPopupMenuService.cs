using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Input.Menus;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Defines a clean interface to popup menus required by the rubicon system.
    /// </summary>
    public interface IPopupMenuService
    {
        /// <summary>
        /// Location is in atom coordinates, not screen coordinates.
        /// </summary>
        void ShowPopupMenu(PopupMenu menu, AtomPoint location);
    }
}
