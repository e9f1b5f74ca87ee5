using System;
#if DEBUG
using System.Diagnostics;
#endif
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    #region AstFunction

    /// <summary>
    /// A script function AST node
    /// </summary>
    public class AstFunction : AstNode
    {
        #region Class data

        /// <summary>
        /// Number of operands the function has
        /// </summary>
        protected int _numOperands;

        /// <summary>
        /// Function name
        /// </summary>
        protected string _name;
        #endregion

        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.Function; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return _name; }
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
        /// Gets the node precedence.
        /// </summary>
        /// <value>The precedence.</value>
        public override int Precedence
        {
            get { return (int)AstPrecedence.Function; }
        }

        /// <summary>
        /// Gets the number of child nodes this node requires.
        /// </summary>
        /// <value>The number of child nodes.</value>
        public override int NumOperands
        {
            get { return _numOperands; }
        }

        /// <summary>
        /// Gets the node color.
        /// </summary>
        /// <value>The color.</value>
        public override Color Color
        {
            get	{ return AstNode.FunctionColor; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the function name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="AstFunction"/> class.
        /// </summary>
        /// <param name="tokenVal">The token value.</param>
        public AstFunction(string tokenVal)
        {
            _name	= tokenVal;
        }

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstFunction cloned = new AstFunction(_name);
            DoClone(cloned);

            return cloned;
        }

        /// <summary>
        /// Do the actual cloning
        /// </summary>
        /// <param name="destNode">Node to clone into. Cannot be <c>null</c></param>
        protected override void DoClone(AstNode destNode)
        {
            AstFunction node    = destNode as AstFunction;
            if (node == null)
                return;

            node._numOperands   = _numOperands;
            base.DoClone(destNode);
        }
        #endregion

        /// <summary>
        /// Increment the required operand count for this node
        /// </summary>
        public override void IncOperandCount()
        {
            ++_numOperands;
        }

        #region Execute

        /// <summary>
        /// Pre-execute execution of the node.
        /// </summary>
        /// <param name="context">Context for the script execution.</param>
        /// <param name="loop">If <c>true</c>, this node is being re-executed after the initial execution.</param>
        /// <returns><c>true</c> if execution should continue, otherwise <c>false</c></returns>
        public override bool PreExecute(IAstExecContext context, bool loop)
        {
            if (this.NumChildren <= 0)
                return false;

            // NOTE: Args are pushed "upside-down", so they can easily be pop'ed off the stack
            // in the correct order
            for (AstNode argNode=Children.Last; argNode!=null; argNode=argNode.Prev)
                context.PushParam(this, argNode);

            return true;
        }

        /// <summary>
        /// Execute the node to evaluate an expression.
        /// </summary>
        /// <param name="context">Context for the execution.</param>
        /// <returns>The resulting value of the evaluation.</returns>
        public override object Evaluate(IAstExecContext context)
        {
            if (context == null)
                return null;

            // Call the function with the pre-processed arguments
            object value;
            context.ExecuteFunction(this, out value);

            // Return the result
            return value;
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstAssignment

    /// <summary>
    /// An AST node encapsulating an assignment
    /// </summary>
    public class AstAssignment : AstNode
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.Assignment; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "ASSIGN"; }
        }

        /// <summary>
        /// Gets the node precedence.
        /// </summary>
        /// <value>The precedence.</value>
        public override int Precedence
        {
            get { return (int)AstPrecedence.Assignment; }
        }

        /// <summary>
        /// Gets a value indicating whether this node can be stepped into
        /// </summary>
        /// <value><c>true</c> if it can be stepped into; otherwise, <c>false</c>.</value>
        public override bool CanStep
        {
            get { return true; }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the variable node, if any
        /// </summary>
        /// <value>The target node.</value>
        public AstNode TargetNode
        {
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        /// <summary>
        /// Gets the expression node, if any
        /// </summary>
        /// <value>The expression node.</value>
        public AstNode ExpressionNode
        {
            get { return (this.NumChildren <= 1) ? null : Children.First.Next; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstAssignment"/> class.
        /// </summary>
        public AstAssignment()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstAssignment"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstAssignment(AstFlag flags)
        {
            this.Flags	= flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstAssignment"/> class.
        /// </summary>
        /// <param name="varNode">Variable node.</param>
        /// <param name="valueNode">Expression node.</param>
        public AstAssignment(AstNode varNode, AstNode valueNode)
        {
            if (varNode != null && valueNode != null)
            {
                Children.Add(varNode);
                Children.Add(valueNode);
            }
        }
        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstAssignment cloned = new AstAssignment();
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
            if (this.NumChildren < 2)
                return false;

            context.PushParam(this, Children[1]);	// PreExecute "Exp" node to get initial value...
            Children[0].PreExecute(context, loop);

            return true;
        }

        /// <summary>
        /// Execute the node to evaluate an expression.
        /// </summary>
        /// <param name="context">Context for the execution.</param>
        /// <returns>The resulting value of the evaluation.</returns>
        public override object Evaluate(IAstExecContext context)
        {
            if (context == null || this.NumChildren < 2)
                return null;

            AstNode target	= Children.First;
            if (target == null || target.Type != AstType.Variable)
            {
#if DEBUG
                Debug.Assert(false);
#endif
                return null;
            }

            AseVarRef variable	= ((AstVariable)target).EvaluateAsRef(context) as AseVarRef;
            object value		= context.PopParam(this);

            if (variable == null)
                return null;

            variable.SetValue(value);

            return value;
        }
        #endregion

        #endregion
    }
    #endregion
}
