/*
 * Groups the property values to apply to the one atom identified by AtomId.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Design
{
    public class AtomValueChanges
    {
        public AtomValueChanges() { }
        public string AtomId { get; set; }
        public List<AtomPropertyValue> Changes { get; set; }

    }
}
