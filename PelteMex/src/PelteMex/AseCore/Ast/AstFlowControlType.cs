/*
 * Flow-control statement kinds: break, continue or return, with Unknown at 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstFlowControlType
	{
		Unknown,
		Break,
		Continue,
		Return
	}
}
