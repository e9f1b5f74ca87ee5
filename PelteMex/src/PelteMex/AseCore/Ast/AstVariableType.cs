/*
 * Variable kinds; Variable is an alias of Regular, at value 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstVariableType
	{
		Regular,
		Dynamic,
		Variable = Regular
	}
}
