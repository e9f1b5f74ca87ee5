/*
 * Scope a variable reference names: default, local or global.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AstVariableScope
	{
		Default,
		Local,
		Global
	}
}
