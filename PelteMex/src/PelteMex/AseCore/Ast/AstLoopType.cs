/*
 * Loop kinds an AST node can be, with Unknown at 0 and two forms of for.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstLoopType
	{
		Unknown,
		While,
		For,
		SimpleFor
	}
}
