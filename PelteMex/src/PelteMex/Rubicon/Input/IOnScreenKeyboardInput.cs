using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// An atom that takes typed text; its intent picks the on-screen keyboard shown while it has focus.
    /// </summary>
    public interface IOnScreenKeyboardInput
    {
        KeyboardIntent KeyboardIntent { get; }
    }
}
