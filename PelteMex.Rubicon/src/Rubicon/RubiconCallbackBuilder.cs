/*
 * Static holder for the callback factory. Instance stays null until SetInstance runs, and each
 * later call replaces it.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RubiconCallbackBuilder
    {
        public static void SetInstance(IRubiconCallbackFactory factory)
        {
            Instance = factory;
        }
        public static IRubiconCallbackFactory Instance { get; private set; }
    }
}
