/*
 * Describes one popup menu entry: its label, type, optional accelerator, child entries and
 * command. Every constructor that takes an action wraps it into the single Action<PopupMenuItem,
 * Point> shape. This lets the handler call any entry the same way, while each command ignores the
 * arguments it does not need.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Input.Menus
{
    public class PopupMenuItem
    {
        /// <summary>
        /// A new, read-only GUID string for each instance; PopupMenuHandler finds items by this id.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();
        public PopupMenuItemType Type { get; set; }
        public string Label { get; set; }
        public Action<PopupMenuItem, Point> Command { get; set; }
        public List<PopupMenuItem> Children { get; } = new List<PopupMenuItem>();
        public string Accelerator { get; set; }

        /// <summary>
        /// This constructor and the next leave Command null, so the handler's null-conditional call
        /// does nothing for such entries.
        /// </summary>
        public PopupMenuItem(PopupMenuItemType type)
        {
            Type = type;
        }

        public PopupMenuItem(string label, PopupMenuItemType type)
        {
            Label = label;
            Type = type;
        }

        public PopupMenuItem(string label, Action command, PopupMenuItemType type = PopupMenuItemType.Normal)
        {
            Label = label;
            Command = (menu, point) => command();
            Type = type;
        }

        public PopupMenuItem(string label, Action<Point> command, PopupMenuItemType type = PopupMenuItemType.Normal)
        {
            Label = label;
            Command = (menu, point) => command(point);
            Type = type;
        }

        public PopupMenuItem(string label, Action<PopupMenuItem, Point> command, PopupMenuItemType type = PopupMenuItemType.Normal)
        {
            Label = label;
            Command = command;
            Type = type;
        }

        public PopupMenuItem(string label, Action command, string accelerator, PopupMenuItemType type = PopupMenuItemType.Normal)
        {
            Label = label;
            Command = (menu, point) => command();
            Type = type;
            Accelerator = accelerator;
        }
    }
}
