/*
 * Word operators for logical and, or and not, starting at And as 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstOperatorKeywordType
	{
		And,
		Or,
		Not
	}
}
