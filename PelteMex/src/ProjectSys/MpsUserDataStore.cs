/*
 * Groups named variables into sets and sets by record ID, with read-only lookup and enumeration of
 * the values.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.AseCore.Ast;

namespace ProjectSys
{
	//
	// MpsUserVariableSet
	//
	public class MpsUserVariableSet : IEnumerable<MpsUserVariable>
	{
		private Dictionary<string, MpsUserVariable> _variables;

		public MpsUserVariable this[string varName]
		{
			// Throws KeyNotFoundException for an unknown name, so use TryGetValue when the name
			// may be absent. Names match ignoring case, so 'Score' and 'SCORE' are the same entry.
			get { return _variables[varName]; }
		}

		public MpsUserVariableSet()
		{
			_variables = new Dictionary<string, MpsUserVariable>(StringComparer.OrdinalIgnoreCase);
		}

		public bool TryGetValue(string varName, out MpsUserVariable sharedVariable)
		{
			return _variables.TryGetValue(varName, out sharedVariable);
		}

		public IEnumerator<MpsUserVariable> GetEnumerator()
		{
			foreach (KeyValuePair<string, MpsUserVariable> kvp in _variables)
			{
				yield return kvp.Value;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	//
	// MpsUserDataStore
	//
	public class MpsUserDataStore :	  IEnumerable<MpsUserVariableSet>
	{
		//
		// data
		//
		private Dictionary<int, MpsUserVariableSet> _variableSets;
	
		/// <summary>
		/// Unlike the variable set's indexer, a missing record ID gives null rather than throwing.
		/// </summary>
		public MpsUserVariableSet this[int recordID]
		{
			get
			{
				MpsUserVariableSet result;
				if (_variableSets.TryGetValue(recordID, out result))
					return result;
			
				return null;
			}
		}

		public MpsUserDataStore() 
		{
			_variableSets = new Dictionary<int, MpsUserVariableSet>();		
		}

		public IEnumerator<MpsUserVariableSet> GetEnumerator()
		{
			// Yields only the sets; the record IDs they are keyed by are not exposed.
			foreach (KeyValuePair<int, MpsUserVariableSet> kvp in _variableSets)
			{
				yield return kvp.Value;
			}
		}

		// IEnumerable Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

	}
}
