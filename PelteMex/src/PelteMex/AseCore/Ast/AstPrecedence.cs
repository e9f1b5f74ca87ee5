namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// Operator binding strength, the same values as AstNode's precedence constants: a higher
	/// value binds tighter.
	/// </summary>
	public enum AstPrecedence
	{
		Literal = 0,
		Assignment = 2,
		Or = 3,
		And = 4,
		Equal = 5,
		Compare = 6,
		AddSub = 7,
		MulDiv = 8,
		Mod = 8,
		Exp = 9,
		Unary = 10,
		Variable = 20,
		ArrayIndex = 21,
		Function = 30
	}
}
