/*
 * Adds nothing to InputHandler; its constructor only runs the base constructor.
 */
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
    class AppModeInputHandler : InputHandler
    {
        public AppModeInputHandler()
        {
        }
    }
}
