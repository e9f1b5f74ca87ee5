using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Turns the front end's pointer events into the engine's mouse arguments.
    /// </summary>
    public static class MouseEventConverter
    {
        /// <summary>
        /// A button event carries the button that changed; a move or wheel carries the buttons
        /// held. A wheel's delta is in the engine's sense: positive when the wheel turns away
        /// from the user.
        /// </summary>
        public static MouseEventArgs ToEventArgs(MouseEvent e, bool isButtonEvent)
        {
            MouseButtons buttons = isButtonEvent ? FromButton(e.Button) : FromButtons(e.Buttons);
            int delta = e is MouseWheelEvent wheel ? -wheel.DeltaY : 0;
            int clicks = isButtonEvent ? (e.Clicks > 0 ? e.Clicks : 1) : 0;
            return new MouseEventArgs(buttons, clicks, e.X, e.Y, delta);
        }

        public static MouseButtons FromButton(int button)
        {
            switch (button)
            {
                case 0: return MouseButtons.Left;
                case 1: return MouseButtons.Middle;
                case 2: return MouseButtons.Right;
                case 3: return MouseButtons.XButton1;
                case 4: return MouseButtons.XButton2;
                default: return MouseButtons.None;
            }
        }

        public static MouseButtons FromButtons(int buttons)
        {
            MouseButtons result = MouseButtons.None;
            if ((buttons & 1) != 0) result |= MouseButtons.Left;
            if ((buttons & 2) != 0) result |= MouseButtons.Right;
            if ((buttons & 4) != 0) result |= MouseButtons.Middle;
            if ((buttons & 8) != 0) result |= MouseButtons.XButton1;
            if ((buttons & 16) != 0) result |= MouseButtons.XButton2;
            return result;
        }
    }
}
