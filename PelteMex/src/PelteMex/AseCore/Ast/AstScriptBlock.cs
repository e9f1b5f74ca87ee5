using System;

namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// An AST node for a "script block" - a block that encapsulates
	/// all the nodes for a particular script.
	/// </summary>
	public class AstScriptBlock : AstBlock
	{
		#region AstNode virtual properties

		/// <summary>
		/// Gets the node type.
		/// </summary>
		/// <value>The type of the node.</value>
		public override AstType Type
		{
			get	{ return AstType.ScriptBlock; }
		}

		/// <summary>
		/// Gets the node as a string.
		/// </summary>
		/// <value>The node string.</value>
		public override string NodeString
		{
			get	{ return "SCRIPTBLOCK"; }
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the name of the script.
		/// </summary>
		/// <value>The name of the script.</value>
		public string ScriptName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the text for the script.
		/// </summary>
		/// <value>The text of the script.</value>
		public string ScriptText
		{
			get;
			set;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes a new instance of the <see cref="AstScriptBlock"/> class.
		/// </summary>
		public AstScriptBlock()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AstScriptBlock"/> class.
		/// </summary>
		/// <param name="scriptText">The text of the script.</param>
		public AstScriptBlock(string scriptText)
		{
			ScriptText = scriptText;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AstScriptBlock"/> class.
		/// </summary>
		/// <param name="scriptText">The text of the script.</param>
		/// <param name="flags">The <see cref="AstFlag" />s</param>
		public AstScriptBlock(string scriptText, AstFlag flags)
		{
			ScriptText	= scriptText;
			this.Flags = flags;
		}

		/// <summary>
		/// Gets the script source text for the specified line number (0-based).
		/// </summary>
		/// <param name="lineNumber">The line number.</param>
		/// <returns>The line of the script if found, otherwise <c>null</c>.</returns>
		public string GetScriptLine(int lineNumber)
		{
			int i		= 0;
			for (int l=0; l<lineNumber; l++)
			{
				// Only CRLF ends a line; a lone LF does not. LF-only text is treated as a single
				// line 0. For "a\r\nb", line 1 starts at index 3 and returns "b". A negative
				// lineNumber skips the loop and returns line 0. A null ScriptText throws.
				i	= ScriptText.IndexOf("\r\n", i);
				if (i < 0)
				{
					// Not enough lines
					return null;
				}

				// Next line
				i	+= 2;
			}

			if (i < 0)
			{
				return null;
			}

			// The last line has no terminator, so Substring(i) takes the rest of the text. If the
			// text ends with CRLF, asking for the line after it returns an empty string rather
			// than null.
			int j	= ScriptText.IndexOf("\r\n", i);
			return (j < 0) ? ScriptText.Substring(i) : ScriptText.Substring(i, j-i);
		}
		
		#endregion
	}
}
