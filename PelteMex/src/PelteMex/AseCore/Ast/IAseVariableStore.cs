/*
 * Named script variables: get or set one by name, or enumerate the references held.
 */
using System.Collections.Generic;

namespace PelteMex.AseCore.Ast
{
    public interface IAseVariableStore
    {
        AseVarRef GetVariable(string varName);
        IAseVariableStore SetVariable(string varName, AseVariable var);
        IEnumerable<AseVarRef> GetVariablesEnumerator();
    }
}
