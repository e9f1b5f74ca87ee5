using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Use mode: input goes on to the main window, whose atoms run their scripts.
    /// </summary>
    public class UseMode : AppModeHandler
    {
        public UseMode(MainWindowHost owner) : base(owner, ApplicationMode.Use)
        {
        }

        /// <summary>
        /// Drops in use mode go to the atom under the pointer, which keeps nothing to take back;
        /// only the pending drop's notice is cleared.
        /// </summary>
        public void CancelLastDragDrop()
        {
            _owner.OnDragDrop(false);
        }
    }
}
