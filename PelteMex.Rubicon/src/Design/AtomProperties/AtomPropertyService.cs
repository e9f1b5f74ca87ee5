using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Atoms;

namespace PelteMex.Rubicon.Design.AtomProperties
{
    /// <summary>
    /// The open activity's atoms, found by id, with the values of the properties each atom lists
    /// (none for an atom that lists none).
    /// </summary>
    public class AtomPropertyService : IAtomPropertyService
    {
        private readonly IAtomLookup _atomLookup;
        private readonly IAtomPropertyAccessor _accessor;

        public AtomPropertyService(IAtomLookup atomLookup, IAtomPropertyAccessor accessor)
        {
            _atomLookup = atomLookup;
            _accessor = accessor;
        }

        public AtomValues GetAtomPropertyValues(string atomId)
        {
            var atom = _atomLookup.FindAtomById(atomId);
            if (atom == null)
            {
                return null;
            }
            return new AtomValues
            {
                AtomId = atomId,
                Type = atom.GetType().Name,
                FriendlyObjectName = atom.Name,
                PropertyValues = (atom.GetPropertyEnumerator() ?? Enumerable.Empty<PelteMex.Atom.AtomPropertyDef>())
                    .Select(def => _accessor.GetPropertyValue(atom, def.PropertyName, def.Type))
                    .ToList(),
            };
        }

        /// <summary>
        /// Changes for an atom that is not found are skipped; each changed atom is redrawn.
        /// </summary>
        public async Task<List<Atom.Atom>> SetAtomPropertyValues(AtomValueChanges[] values)
        {
            var changed = new List<Atom.Atom>();
            foreach (var change in values)
            {
                var atom = _atomLookup.FindAtomById(change.AtomId);
                if (atom == null)
                {
                    continue;
                }
                foreach (var value in change.Changes ?? new List<AtomPropertyValue>())
                {
                    await _accessor.SetPropertyValue(atom, value);
                }
                atom.Invalidate();
                changed.Add(atom);
            }
            return changed;
        }
    }
}
