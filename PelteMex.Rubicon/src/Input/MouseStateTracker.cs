/*
 * Keeps the latest pointer position and held buttons from the front end's events, so code can
 * query mouse state between events.
 */
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
    public class MouseStateTracker : IMouseStateTracker
    {
        public Point Position { get; private set; }

        public MouseButtons MouseButtons { get; private set; }

        /// <summary>
        /// Each update replaces the position and the buttons held.
        /// </summary>
        public void Update(MouseEvent mouseEvent)
        {
            Position = new Point(mouseEvent.X, mouseEvent.Y);
            // The held-buttons bit mask is read even for press and release events.
            MouseButtons = MouseEventConverter.FromButtons(mouseEvent.Buttons);
        }
    }
}
