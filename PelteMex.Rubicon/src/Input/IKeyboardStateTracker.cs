/*
 * Folds each KeyStateEvent passed to Update into state read back through ModifierKeys.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input
{
    public interface IKeyboardStateTracker
    {
        void Update(KeyStateEvent keyStateEvent);

        Keys ModifierKeys { get; }
    }
}
