/*
 * Carries an atom's id, type string, friendly name and full list of property values as one read
 * result.
 */
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Design
{
    public class AtomValues
    {
        public AtomValues() { }
        public string AtomId { get; set; }
        public string Type { get; set; }
        public string FriendlyObjectName { get; set; }
        public List<AtomPropertyValue> PropertyValues { get; set; }
    }
}
