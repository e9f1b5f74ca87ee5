/*
 * The factory creates a popup host for an atom at a position and size, with a title and a modal
 * flag; Close dismisses it.
 */
using PelteMex.AppManager;

namespace PelteMex.Atom;


public interface ISysPopupHost
{
    void Close();
}

public interface ISysPopupHostFactory
{
    ISysPopupHost Create(IAppMngr appMngr, Atom atom, int x, int y, int width, int height, string title, bool modal);
}
