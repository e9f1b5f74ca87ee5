/*
 * Returns the system dialog of the requested type for a main window, displayed or not.
 */
namespace PelteMex.Interfaces;

public interface ISystemDialogFactory
{
    T GetSystemDialog<T>(IMainWindow mainWindow, bool display)
        where T : IAtomSystemDialog;
}
