/*
 * Context an AST node executes in: random numbers, parameter values pushed and popped per node,
 * function calls returning an AstExecResult and an out value, global or local variables, and value
 * comparison.
 */
namespace PelteMex.AseCore.Ast
{
	public interface IAstExecContext
	{
		// -------
		// Expressions
		// -------
		System.Random Random { get; }
		bool PushParam(AstNode execNode, AstNode valueNode);
		object PopParam(AstNode execNode);
        AstExecResult ExecuteFunction(AstFunction funcNode, out object rtrnValue);

        // Variables
        AseVarRef GetVariable(string varName);
        AseVarRef GetGlobal(string varName);
        AseVarRef GetLocal(string varName);
        IAseVariableStore SetGlobal(string varName, AseVariable var);
        IAseVariableStore SetLocal(string varName, AseVariable var);

        // Comparison
        int Compare(object a, object b);
	}
}
