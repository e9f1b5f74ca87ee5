/*
 * Reports mouse buttons and position through two delegates that the host installs with the
 * setters. Each property read invokes its delegate again, so the values are live rather than
 * cached.
 */
using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces {
    public static class MouseState {
        /// <summary>
        /// Each getter must be set before its property is read, or the read throws
        /// NullReferenceException.
        /// </summary>
        private static Func<MouseButtons> _mouseButtonsGetter;
        private static Func<Point> _mousePositionGetter;

        public static void SetMouseButtonsGetter(Func<MouseButtons> mouseButtonGetting)
        {
            _mouseButtonsGetter = mouseButtonGetting;
        }

        public static void SetMousePositionGetter(Func<Point> mousePositionGetter)
        {
            _mousePositionGetter = mousePositionGetter;
        }

        public static MouseButtons MouseButtons {
            get { return _mouseButtonsGetter.Invoke(); }
        }

        public static Point Position {
            get { return _mousePositionGetter.Invoke(); }
        }
    }
}
