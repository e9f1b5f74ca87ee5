/*
 * Keeps only the modifier keys of the most recent key state event, replacing them on each update.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
    public class KeyboardStateTracker : IKeyboardStateTracker
    {
        public Keys ModifierKeys { get; private set; }

        public void Update(KeyStateEvent keyboardEvent)
        {
            ModifierKeys = KeyboardEventConverter.GetModifiers(keyboardEvent);
        }
    }
}
