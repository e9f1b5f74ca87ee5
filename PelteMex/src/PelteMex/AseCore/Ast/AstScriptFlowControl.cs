using System;

namespace PelteMex.AseCore.Ast
{
    #region AstFlowControl

    /// <summary>
    /// An AST node on encapsulating a flow control keyword ("Break", "Continue" and "Return")
    /// </summary>
    public abstract class AstFlowControl : AstKeyword
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            // Break, Continue and Return share one node type. FlowControlType tells them apart.
            get { return AstType.FlowControl; }
        }

        /// <summary>
        /// Gets a value indicating whether this node can be stepped into
        /// </summary>
        /// <value><c>true</c> if it can be stepped into; otherwise, <c>false</c>.</value>
        public override bool CanStep
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this node can be executed.
        /// </summary>
        /// <value><c>true</c> if executable; otherwise, <c>false</c>.</value>
        public override bool CanExecute
        {
            get { return true; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the type of the flow control keyword.
        /// </summary>
        /// <value>The type of the flow control keyword.</value>
        public virtual AstFlowControlType FlowControlType
        {
            get { return AstFlowControlType.Unknown; }
        }

        #endregion

        #region Public methods

        #region Execute

        /// <summary>
        /// Completes execution of a flow control keyword with the given result and value.
        /// </summary>
        /// <param name="result">The execution result to return.</param>
        /// <param name="value">The value to pass back.</param>
        /// <param name="newNode">Return: Always <c>null</c>.</param>
        /// <param name="rtrnValue">Return: The value passed in.</param>
        /// <returns>The execution result passed in.</returns>
        protected AstExecResult ReturnExecute(AstExecResult result, object value, out AstNode newNode, out object rtrnValue)
        {
            // A null node means there is nothing to step to. The interpreter has to act on the
            // result code instead.
            newNode         = null;
            rtrnValue       = value;
            return result;
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstBreak

    /// <summary>
    /// An AST node for a "Break" keyword.
    /// </summary>
    public class AstBreak : AstFlowControl
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "BREAK"; }
        }
        #endregion

        #region AstFlowControl virtual properties

        /// <summary>
        /// Gets the type of the flow control keyword.
        /// </summary>
        /// <value>The type of the flow control keyword.</value>
        public override AstFlowControlType FlowControlType
        {
            get { return AstFlowControlType.Break; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstBreak"/> class.
        /// </summary>
        public AstBreak()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstBreak"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstBreak(AstFlag flags)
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
            // Break carries no value. The Break result alone tells the interpreter to leave the
            // enclosing loop.
            return ReturnExecute(AstExecResult.Break, null, out newNode, out rtrnValue);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstBreak cloned = new AstBreak();
            DoClone(cloned);

            return cloned;
        }

        #endregion

        #endregion
    }
    #endregion

    #region AstContinue

    /// <summary>
    /// An AST node for a "Continue" keyword.
    /// </summary>
    public class AstContinue : AstFlowControl
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "CONTINUE"; }
        }

        #endregion

        #region AstFlowControl virtual properties

        /// <summary>
        /// Gets the type of the flow control keyword.
        /// </summary>
        /// <value>The type of the flow control keyword.</value>
        public override AstFlowControlType FlowControlType
        {
            get { return AstFlowControlType.Continue; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstContinue"/> class.
        /// </summary>
        public AstContinue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstContinue"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstContinue(AstFlag flags)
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
            // Continue carries no value. The Continue result tells the interpreter to start the
            // loop's next pass.
            return ReturnExecute(AstExecResult.Continue, null, out newNode, out rtrnValue);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstContinue cloned = new AstContinue();
            DoClone(cloned);

            return cloned;
        }

        #endregion

        #endregion
    }
    #endregion

    #region AstReturn

    /// <summary>
    /// An AST node for a "Return" keyword.
    /// </summary>
    public class AstReturn : AstFlowControl
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "RETURN"; }
        }

        #endregion

        #region AstFlowControl virtual properties

        /// <summary>
        /// Gets the type of the flow control keyword.
        /// </summary>
        /// <value>The type of the flow control keyword.</value>
        public override AstFlowControlType FlowControlType
        {
            get { return AstFlowControlType.Return; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the expression whose value is to be returned.
        /// </summary>
        /// <value>The expression node.</value>
        public AstNode ValueNode
        {
            // A Return without a child returns null.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }
        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstReturn"/> class.
        /// </summary>
        public AstReturn()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstReturn"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstReturn(AstFlag flags)
        {
            this.Flags	= flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstReturn"/> class.
        /// </summary>
        /// <param name="expNode">Expression node.</param>
        public AstReturn(AstNode expNode)
        {
            if (expNode != null)
                Children.Add(expNode);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstReturn cloned = new AstReturn();
            DoClone(cloned);

            return cloned;
        }

        #endregion
        #region Execute

        /// <summary>
        /// Pre-execute execution of the node.
        /// </summary>
        /// <param name="context">Context for the script execution.</param>
        /// <param name="loop">If <c>true</c>, this node is being re-executed after the initial execution.</param>
        /// <returns><c>true</c> if execution should continue, otherwise <c>false</c></returns>
        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            // A bare Return pushes nothing. Execute checks the same child count before popping, so
            // the stack stays balanced.
            if (this.NumChildren < 1)
                return false;

            context.PushParam(this, Children[0]);

            return true;
        }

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
            // A pop happens only when PreExecute pushed a value. Popping for a bare Return would
            // take another node's parameter.
            return ReturnExecute(AstExecResult.Return, (this.NumChildren < 1) ? null : context.PopParam(this), out newNode, out rtrnValue);
        }

        #endregion

        #endregion
    }

    #endregion

    #region AstEnd

    /// <summary>
    /// An AST node for an end to a custom scope
    /// </summary>
    public class AstEnd : AstKeyword
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            // End only marks the close of a scope. It does not override Execute, and AstRandom
            // excludes it from its choices when it is the last child.
            get { return AstType.End; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "END"; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstEnd"/> class.
        /// </summary>
        public AstEnd()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstEnd"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstEnd(AstFlag flags)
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
            AstEnd cloned = new AstEnd();
            DoClone(cloned);

            return cloned;
        }

        #endregion

        #endregion
    }
    #endregion
}
