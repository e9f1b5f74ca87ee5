/*
 * Pairs a variable name with its AseVariable; both fields are public and can be reassigned.
 */
using DataManager;
using PelteMex.AseCore.Ast;
using PelteMex.Atom;
using PelteMex.Core;

namespace ProjectSys
{
	//
	// MpsUserVariable
	//
	public class MpsUserVariable
	{
		public string Name;
		public AseVariable Variable;

		public MpsUserVariable(string name, AseVariable variable)
		{
			Name = name;
			Variable = variable;
		}
	}
}
