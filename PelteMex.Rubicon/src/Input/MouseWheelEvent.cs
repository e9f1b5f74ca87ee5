namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// A wheel turn from the front end; DeltaY is positive when the content scrolls down.
    /// </summary>
    public class MouseWheelEvent : MouseEvent
    {
        public int DeltaX { get; set; }
        public int DeltaY { get; set; }
    }
}
