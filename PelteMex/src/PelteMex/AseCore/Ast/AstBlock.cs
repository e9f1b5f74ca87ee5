using System;

namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// An AST node encapsulating a block keyword.
	/// </summary>
	public class AstBlock : AstNode
	{
		#region AstNode virtual properties

		/// <summary>
		/// Gets the node type.
		/// </summary>
		/// <value>The type of the node.</value>
		public override AstType Type
		{
			get	{ return AstType.Block; }
		}

		/// <summary>
		/// Gets the node as a string.
		/// </summary>
		/// <value>The node string.</value>
		public override string NodeString
		{
			get	{ return "BLOCK"; }
		}

		/// <summary>
		/// Gets a value indicating whether this node can be executed.
		/// </summary>
		/// <value><c>true</c> if executable; otherwise, <c>false</c>.</value>
		public override bool CanExecute
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether this node can be executed as a transition block.
		/// </summary>
		/// <value><c>true</c> if it is an executable block; otherwise, <c>false</c>.</value>
		public override bool IsExecutableBlock
		{
			get { return true; }
		}

		#endregion

		#region Public methods

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AstBlock"/> class.
		/// </summary>
		public AstBlock()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AstBlock"/> class.
		/// </summary>
		/// <param name="flags">The <see cref="AstFlag" />s</param>
		public AstBlock(AstFlag flags)
		{
			this.Flags	= flags;
		}

		#endregion

		#region Execute

		/// <summary>
		/// Executes this keyword node
		/// </summary>
		/// <param name="context">Context for the script execution.</param>
		/// <param name="loop">If <c>true</c>, this node is being re-executed after the initial execution.</param>
		/// <param name="newNode">Return: The node to step to.</param>
		/// <param name="rtrnValue">Return: The return value of the execution.</param>
		/// <returns></returns>
		public override AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
		{
			rtrnValue = null;
			// A block pushes itself rather than a child, so the interpreter steps into this node's
			// own children. It passes false where the loop nodes pass true. A block never produces
			// a return value.
			return this.PushNode(this, false, out newNode);
		}

		#endregion

		#region Clone

		/// <summary>
		/// Create a cloned copy of this node and all child nodes
		/// </summary>
		/// <returns>A cloned copy of the nodes.</returns>
		public override AstNode Clone()
		{
			// Flags are not passed to the constructor here. Anything beyond a fresh node has to
			// come from DoClone.
			AstBlock cloned = new AstBlock();
			DoClone(cloned);

			return cloned;
		}

		#endregion

		#endregion
	}
}
