namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// Members are grouped by role; None comes last, so the default is Block, not None.
	/// </summary>
	public enum AstType
	{
		// Structure nodes
		Block,
		If,
		ElseIf,
		Else,
		Loop,
		Random,
		Option,

		// Operative nodes
		Assignment,
		FlowControl,

		// Special nodes
		End, 
		Comment,

		// Resolvable nodes
		ScriptBlock,
		Function,
		Variable,
		Literal,
		Operator,
		ArrayIndex,

		// Special resolvable nodes
		Token,

		None,

		// Kinds of the editor's script blocks (the block model that PelteMex.Rubicon and PelteMex.Rubicon.Electron convert): each is
		// the AST kind it converts to, so one converter table serves nodes and blocks. A
		// parameter's parent is the function it is passed to.
		Param = Function,
		AssignmentBlock = Assignment,
		ActionBlock = Function,
		VariableBlock = Variable,
		LiteralBlock = Literal
	}
}
