/*
 * Runs popup menu commands by id. InvokeCommand searches the menu tree for the item and calls its
 * command with the menu's location. Sending MenuClosedCommandId drops the menu, so later ids do
 * nothing.
 */
using System;
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input.Menus
{
    [RubiconObjectProxyable]
    public class PopupMenuHandler
    {
        public const string MenuClosedCommandId = "__MENU_CLOSED__";

        private PopupMenu _menu;
        private readonly AtomPoint _menuLocation;

        public PopupMenuHandler(PopupMenu menu, AtomPoint menuLocation)
        {
            _menu = menu;
            _menuLocation = menuLocation;
        }

        public void InvokeCommand(string commandId)
        {
            if (_menu == null)
                return;

            // Item ids are generated GUID strings, so MenuClosedCommandId never matches an item
            // and only clears the menu.
            var menuItem = FindItem(_menu.Items, commandId);

            menuItem?.Command?.Invoke(menuItem, (System.Drawing.Point)_menuLocation);

            if (commandId == MenuClosedCommandId)
                _menu = null;
        }

        private PopupMenuItem FindItem(IEnumerable<PopupMenuItem> items, string commandId)
        {
            if (items == null)
                return null;

            // The search is depth-first: an item is checked, then its whole subtree, before its
            // next sibling. The id match ignores case.
            foreach (var item in items)
            {
                if (item.Id.Equals(commandId, StringComparison.OrdinalIgnoreCase))
                    return item;

                var childItem = FindItem(item.Children, commandId);
                if (childItem != null)
                    return childItem;
            }

            return null;
        }
    }
}
