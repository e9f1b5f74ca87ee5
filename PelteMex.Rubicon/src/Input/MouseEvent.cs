namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// A pointer event from the front end: the position in the window's client area, the button
    /// that changed (0 left, 1 middle, 2 right, 3 and 4 the extra buttons) and the buttons held
    /// (bits 1 left, 2 right, 4 middle, 8 and 16 the extra buttons).
    /// </summary>
    public class MouseEvent : KeyStateEvent
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Button { get; set; }
        public int Buttons { get; set; }
        public int Clicks { get; set; }
    }
}
