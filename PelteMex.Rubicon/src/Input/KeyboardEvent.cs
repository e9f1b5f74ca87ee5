/*
 * Key state event extended with the key text, the code and an auto-repeat flag.
 */
namespace PelteMex.Rubicon.Input
{
    public class KeyboardEvent : KeyStateEvent
    {
        public string Key { get; set; }
        public string Code { get; set; }
        public bool Repeat { get; set; }
    }
}
