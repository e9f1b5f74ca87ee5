/*
 * Token kinds a script is split into: punctuation, operators, literals, words, comments, and the
 * EOL, EmptyParam and EOP markers, with None at 0.
 */
namespace PelteMex.AseCore.Ast
{
	public enum AseTokenType
	{
		None,
		LeftParen,
		RightParen,
		Not,
		Exponent,
		Modulus,
		Multiply,
		Divide,
		Add,
		Subtract,
		LessThan,
		GreaterThan,
		Equal,
		LeftBrace,
		RightBrace,
        LeftBracket,
        RightBracket,
		Comma,
		Numeric,
		String,
		Word,
		Comment,
		EOL,
		EmptyParam,
		EOP
	}
}
