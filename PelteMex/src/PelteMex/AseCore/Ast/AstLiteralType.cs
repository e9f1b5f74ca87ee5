namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// Unknown is zero, so Null must be set explicitly, never left by default.
	/// </summary>
	public enum AstLiteralType
	{
		Unknown,
		Null,
		True,
		False,
		String,
		Number,
		// The two boolean literals under the names the script converters use
		Boolean = True,
		Bool2 = False
	}
}
