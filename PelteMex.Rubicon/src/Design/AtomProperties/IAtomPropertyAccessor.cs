using PelteMex.Atom;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Design.AtomProperties
{
    /// <summary>
    /// Defines required functionality for a class that wraps an atom and provides
    /// getting and setting property values.
    /// </summary>
    public interface IAtomPropertyAccessor
    {
        /// <summary>
        /// Reads one property by name; the type argument says how the stored value should be
        /// interpreted.
        /// </summary>
        AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type);
        /// <summary>
        /// Asynchronous, so callers must await it before reading the property back.
        /// </summary>
        Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty);
    }
}
