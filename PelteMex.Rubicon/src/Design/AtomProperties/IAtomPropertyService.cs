using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Design.AtomProperties
{
    /// <summary>
    /// Define access to the atom property values service an implementor must 
    /// supply for Trigger.Page to function properly
    /// </summary>
    public interface IAtomPropertyService
    {
        /// <summary>
        /// Retrieves all of the atom property values for the atom with the passed 
        /// atomId
        /// </summary>
        AtomValues GetAtomPropertyValues(string atomId);

        /// <summary>
        /// Converts the atompropertyvalues in the passed array to a list, 
        /// applies those property value changes to each atom indicated in the 
        /// atompropertyvaluechanges object.
        /// Returns a list of all atoms that are affected by the change.
        /// </summary>
        Task<List<Atom.Atom>> SetAtomPropertyValues(AtomValueChanges[] values);
    }
}
