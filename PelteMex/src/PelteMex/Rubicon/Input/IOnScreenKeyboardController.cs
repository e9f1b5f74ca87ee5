using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Shows and hides the host's on-screen keyboard.
    /// </summary>
    public interface IOnScreenKeyboardController
    {
        void ShowKeyboard(KeyboardIntent intent);
        void HideKeyboard();
    }
}
