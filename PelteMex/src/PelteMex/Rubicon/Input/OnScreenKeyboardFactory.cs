/*
 * Holds one global, settable on-screen keyboard controller instance.
 */
namespace PelteMex.Rubicon.Input
{
    public class OnScreenKeyboardFactory
    {
        public static IOnScreenKeyboardController Instance { get; set; }
    }
}
