/*
 * Holds a popup menu's top-level items in a list created along with the menu.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Input.Menus
{
    public class PopupMenu
    {
        public List<PopupMenuItem> Items { get; } = new List<PopupMenuItem>();
    }
}
