using System;
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// An AST node encapsulating a comment.
	/// </summary>
	public class AstComment : AstNode
	{
		#region Class data

		/// <summary>
		/// The comment text.
		/// </summary>
		protected string _comment;

		#endregion

		#region AstNode virtual properties

		/// <summary>
		/// Gets the node type.
		/// </summary>
		/// <value>The type of the node.</value>
		public override AstType Type
		{
			get	{ return AstType.Comment; }
		}

		/// <summary>
		/// Gets the node as a string.
		/// </summary>
		/// <value>The node string.</value>
		public override string NodeString
		{
            get { return _comment; }
		}

		/// <summary>
		/// Gets the node color.
		/// </summary>
		/// <value>The color.</value>
		public override Color Color
		{
			get { return AstNode.CommentColor; }
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the comment text.
		/// </summary>
		/// <value>The comment text.</value>
		public string Comment
		{
			get	{ return _comment; }
			// The setter trims, but the constructors store the text as given. A comment built from
			// a token therefore keeps its surrounding whitespace until it is reassigned. A null
			// value throws here.
			set	{ _comment	= value.Trim(); }
		}

		#endregion

		#region Public methods

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AstComment"/> class.
		/// </summary>
		/// <param name="tokenVal">The string value.</param>
		public AstComment(string tokenVal)
		{
			// This is stored untrimmed. Clone passes this raw field on, so a clone holds exactly
			// the same text, whitespace included.
			_comment	= tokenVal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AstComment"/> class.
		/// </summary>
		/// <param name="tokenVal">The string value.</param>
		/// <param name="flags">The <see cref="AstFlag" />s</param>
		public AstComment(string tokenVal, AstFlag flags)
			: this(tokenVal)
		{
			this.Flags	= flags;
		}

		#endregion

		#region Clone

		/// <summary>
		/// Create a cloned copy of this node and all child nodes
		/// </summary>
		/// <returns>A cloned copy of the nodes.</returns>
		public override AstNode Clone()
		{
			// Rebuilding from the field skips the trimming setter. Any other node state must be
			// carried across by DoClone.
			AstComment cloned = new AstComment(_comment);
			DoClone(cloned);

			return cloned;
		}

		#endregion

		#endregion
	}
}
