/*
 * Shapes of script variable; Single is an alias of Variable, at value 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AseVarType
	{
		Variable,
		List,
		Table,
		Single = Variable,
	}
}
