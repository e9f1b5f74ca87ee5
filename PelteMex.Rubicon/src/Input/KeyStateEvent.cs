namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// The modifier keys held when the front end saw an event, under the names the front end's
    /// events give them.
    /// </summary>
    public class KeyStateEvent
    {
        public bool AltKey { get; set; }
        public bool CtrlKey { get; set; }
        public bool ShiftKey { get; set; }
        public bool MetaKey { get; set; }
    }
}
