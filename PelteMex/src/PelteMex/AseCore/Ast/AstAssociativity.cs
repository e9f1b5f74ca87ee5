/*
 * Operator associativity: none, left or right, with None at 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstAssociativity
	{
		None,
		Left,
		Right
	}
}
