/*
 * Carries the rectangle a paint handler should redraw; it is fixed at construction and cannot be
 * changed afterwards.
 */
using System;
using System.Drawing;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces {
    public class PaintEventArgs : EventArgs {
        public PaintEventArgs(Rectangle clipRectangle)
        {
            ClipRectangle = clipRectangle;
        }

        public Rectangle ClipRectangle { get; }
    }
}
