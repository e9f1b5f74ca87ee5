/*
 * System dialog for choosing an atom while another atom is being edited; SelectedAtom may be null.
 */
namespace PelteMex.Atom;

using PelteMex.Interfaces;

public interface IPickAnAtom : IAtomSystemDialog
{
    void InitializeDialog(object appMngr, Atom atomBeingEdited);
    Atom? SelectedAtom { get; }
}
