/*
 * Holds one named atom property for the designer: its value, its AtomPropertyType and an optional
 * extra Data object. Either constructor can fill it.
 */
using PelteMex.Atom;
using System;

namespace PelteMex.Rubicon.Design
{
    public class AtomPropertyValue
    {
        public AtomPropertyValue() { }

        public AtomPropertyValue(string name, object value, AtomPropertyType type, object data = null)
        {
            Name = name;
            Value = value;
            Type = type;
            Data = data;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public object Data { get; set; }
        public AtomPropertyType Type { get; set; }
    }
}
