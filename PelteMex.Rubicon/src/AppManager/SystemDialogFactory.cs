using PelteMex.Atom;
using PelteMex.Interfaces;

namespace PelteMex.Rubicon.AppManager
{
    /// <summary>
    /// The system dialogs play mode shows on its own pages. The front end shows every system
    /// dialog itself, so there is none here and each request gets null.
    /// </summary>
    public class SystemDialogFactory : ISystemDialogFactory
    {
        public T GetSystemDialog<T>(IMainWindow mainWindow, bool display) where T : IAtomSystemDialog
        {
            return default;
        }
    }
}
