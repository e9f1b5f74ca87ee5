using PelteMex.Atom;

namespace PelteMex.Rubicon.Atoms
{
    public interface IAtomLookup
    {
        /// <summary>
        /// Looks up an atom by its id; the return type is the Atom class from the PelteMex.Atom
        /// namespace, qualified to avoid clashing with that namespace.
        /// </summary>
        Atom.Atom FindAtomById(string atomId);
    }
}
