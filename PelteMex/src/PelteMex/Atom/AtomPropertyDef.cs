/*
 * Pairs a property name with its AtomPropertyType; both are set once in the constructor and never
 * changed.
 */
using System;
namespace PelteMex.Atom
{
	public class AtomPropertyDef
	{
		public string PropertyName { get; }

		public AtomPropertyType Type { get; }

		/// <summary>
		/// Neither argument is checked, so a null name is stored as given.
		/// </summary>
		public AtomPropertyDef(String propertyName, AtomPropertyType type)
		{
			this.PropertyName = propertyName;
			this.Type = type;
		}
	}
}
