/*
 * Describes one scroll event: its kind, its old and new positions, and its orientation. The
 * shorter constructors all chain into the four-argument one, which sets OldValue to 0 and
 * orientation to Horizontal when the caller omits them.
 */
using System;
using System.Runtime.InteropServices;
using PelteMex.Atom;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces {
    [ComVisible(true)]
    public class ScrollEventArgs : EventArgs {
        /// <summary>
        /// For example, (type, 5) yields OldValue 0, NewValue 5 and Horizontal orientation.
        /// </summary>
        public ScrollEventArgs(ScrollEventType type, int newValue)
            : this(type, newValue, DvScrollBar.ScrollStyle.Horizontal) {}

        public ScrollEventArgs(ScrollEventType type, int newValue, DvScrollBar.ScrollStyle scroll)
            : this(type, 0, newValue, scroll) {}

        public ScrollEventArgs(ScrollEventType type, int oldValue, int newValue)
            : this(type, oldValue, newValue, DvScrollBar.ScrollStyle.Horizontal) {}

        public ScrollEventArgs(ScrollEventType type, int oldValue, int newValue, DvScrollBar.ScrollStyle scroll) {
            Type = type;
            OldValue = oldValue;
            NewValue = newValue;
            ScrollOrientation = scroll;
        }

        public DvScrollBar.ScrollStyle ScrollOrientation { get; }

        public ScrollEventType Type { get; }


        /// <summary>
        /// Unlike the other properties, NewValue has a setter, so a handler can change the position
        /// after the event is constructed.
        /// </summary>
        public int NewValue { get; set; }

        public int OldValue { get; }
    }
}
