/*
 * Bit flags on AST nodes for layout and comments, one bit each from 1 to 32, so they combine.
 */
using System;

namespace PelteMex.AseCore.Ast
{
	[Flags]
	public enum AstFlag
	{
		None = 0,
		NewLine = 1 << 0,
		Outdent = 1 << 1,
		Outdent2 = 1 << 2,
		IndentNext = 1 << 3,
		HasComment = 1 << 4,
        IsGroup = 1 << 5
	}
}
