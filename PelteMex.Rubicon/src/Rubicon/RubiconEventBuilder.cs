/*
 * Static holder for the event factory. Instance stays null until SetInstance runs, and each later
 * call replaces it.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RubiconEventBuilder
    {
        public static void SetInstance(IRubiconEventFactory factory)
        {
            Instance = factory;
        }
        public static IRubiconEventFactory Instance { get; private set; }
    }
}
