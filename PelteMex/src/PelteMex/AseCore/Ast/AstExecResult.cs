/*
 * Outcomes of running an AST node, from Error at 0 to requests to push a block, a loop or a
 * recursion.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstExecResult
	{
		Error,
		Ok,
		Break,
		Continue,
		Return,
		PushBlock,
		PushBlockLoop,
		PushRecurse
	}
}
