/*
 * Operator positions: prefix, postfix or binary, with Unknown at 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstOperatorType
	{
		Unknown,
		Prefix,
		Postfix,
		Binary
	}
}
