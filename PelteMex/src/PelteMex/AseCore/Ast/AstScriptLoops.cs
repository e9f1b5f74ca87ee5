using System;
using System.Diagnostics;

namespace PelteMex.AseCore.Ast
{
    #region AstLoop

    /// <summary>
    /// An AST on encapsulating a "Loop" keyword
    /// </summary>
    public abstract class AstLoop : AstKeyword
    {
        #region Class data

        /// <summary>
        /// Max number of loops
        /// </summary>
        protected const int _maxLoops = 10000;
        #endregion

        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            // All loop kinds share this node type. LoopType tells them apart.
            get { return AstType.Loop; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "LOOP"; }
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

        /// <summary>
        /// Gets a value indicating whether this node can be ended.
        /// </summary>
        /// <value><c>true</c> if endable; otherwise, <c>false</c>.</value>
        public override bool IsEndableBlock
        {
            get { return true; }
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Loop type
        /// </summary>
        public virtual AstLoopType LoopType
        {
            // The base class reports Unknown, so each concrete loop must override this.
            get { return AstLoopType.Unknown; }
        }

        #endregion
    }
    #endregion

    #region AstWhileLoop

    /// <summary>
    /// An AST on encapsulating a "Loop While" keyword
    /// </summary>
    public class AstWhileLoop : AstLoop
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "LOOP WHILE"; }
        }
        #endregion

        #region AstLoop virtual properties

        /// <summary>
        /// Gets the loop type
        /// </summary>
        /// <value>The type of the loop.</value>
        public override AstLoopType LoopType
        {
            get { return AstLoopType.While; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the expression node, if any.
        /// </summary>
        /// <value>The expression node.</value>
        public AstNode ExpressionNode
        {
            // Child order is condition, then body. The body is optional at construction, but
            // execution requires both.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        /// <summary>
        /// Gets the execution node, if any.
        /// </summary>
        /// <value>The execution node.</value>
        public AstNode ExecNode
        {
            get { return (this.NumChildren <= 1) ? null : Children.First.Next; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstWhileLoop"/> class.
        /// </summary>
        public AstWhileLoop()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstWhileLoop"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" /> flags.</param>
        public AstWhileLoop(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstWhileLoop"/> class.
        /// </summary>
        /// <param name="expNode">Expression node.</param>
        public AstWhileLoop(AstNode expNode)
        {
            if (expNode != null)
                Children.Add(expNode);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstWhileLoop"/> class.
        /// </summary>
        /// <param name="expNode">Expression node.</param>
        /// <param name="execNode">Execution node.</param>
        public AstWhileLoop(AstNode expNode, AstNode execNode)
        {
            if (expNode != null)
            {
                Children.Add(expNode);
                // The body is added only after a condition. A body alone can never be taken as the
                // condition.
                if (execNode != null)
                    Children.Add(execNode);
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
            AstWhileLoop cloned = new AstWhileLoop();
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
            // PreExecute runs before every pass, including repeats, so the condition is
            // re-evaluated each time round.
            if (context == null || this.NumChildren < 2)
                return false;

            context.PushParam(this, Children.First);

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
            if (!ValidateExecute(context, (this.NumChildren >= 2), out newNode, out rtrnValue))
                return AstExecResult.Error;

            if (ToBoolean(context.PopParam(this)))
            {
                // Passing true marks the body as a loop body. This is how the interpreter knows to
                // come back here and re-check the condition.
                return this.PushNode(Children[1], true, out newNode);
            }

            // A false condition ends the loop with Ok and no node to step to.
            return AstExecResult.Ok;
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstForLoop

    /// <summary>
    /// An AST on encapsulating a "Loop For" keyword
    /// </summary>
    public class AstForLoop : AstLoop
    {
        #region AstLoop virtual properties

        /// <summary>
        /// Gets the loop type
        /// </summary>
        /// <value>The type of the loop.</value>
        public override AstLoopType LoopType
        {
            get { return AstLoopType.For; }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the init node, if any.
        /// </summary>
        /// <value>The init node.</value>
        public AstNode InitNode
        {
            // Child order is init, condition, increment, body. All four must exist for the loop to
            // run.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        /// <summary>
        /// Gets the expression node, if any.
        /// </summary>
        /// <value>The expression node.</value>
        public AstNode ExpressionNode
        {
            get { return (this.NumChildren <= 1) ? null : Children.First.Next; }
        }

        /// <summary>
        /// Gets the increment node, if any.
        /// </summary>
        /// <value>The increment node.</value>
        public AstNode IncrementNode
        {
            get { return (this.NumChildren <= 2) ? null : Children.First.Next.Next; }
        }

        /// <summary>
        /// Gets the execution node, if any.
        /// </summary>
        /// <value>The execution node.</value>
        public AstNode ExecNode
        {
            get { return (this.NumChildren <= 3) ? null : Children.First.Next.Next.Next; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstForLoop"/> class.
        /// </summary>
        public AstForLoop()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstForLoop"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" /> flags.</param>
        public AstForLoop(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstForLoop"/> class.
        /// </summary>
        /// <param name="initNode">Default/initial value.</param>
        /// <param name="expNode">Expression to evaluate each loop.</param>
        /// <param name="incNode">Loop value.</param>
        public AstForLoop(AstNode initNode, AstNode expNode, AstNode incNode)
        {
            // Init, condition and increment must all be present, or nothing is added. The body
            // cannot be added without them.
            if (initNode != null && expNode != null && incNode != null)
            {
                Children.Add(initNode);
                Children.Add(expNode);
                Children.Add(incNode);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstForLoop"/> class.
        /// </summary>
        /// <param name="initNode">Default/initial value.</param>
        /// <param name="expNode">Expression to evaluate each loop.</param>
        /// <param name="incNode">Loop value.</param>
        /// <param name="execNode">Execution node.</param>
        public AstForLoop(AstNode initNode, AstNode expNode, AstNode incNode, AstNode execNode)
        {
            if (initNode != null && expNode != null && incNode != null)
            {
                Children.Add(initNode);
                Children.Add(expNode);
                Children.Add(incNode);
                if (execNode != null)
                    Children.Add(execNode);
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
            AstForLoop cloned = new AstForLoop();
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
            if (this.NumChildren < 4)
                return false;

            // The condition is pushed first and the init/inc node second. Execute therefore pops
            // them in reverse: init/inc first, then the condition.
            context.PushParam(this, Children[1]);	// Pre-eval 'exp' node

            // NOTE: business with ExecLoop being 0 or 2 is a hack
            context.PushParam(this, Children[(loop ? 2 : 0)]);	// Pre-eval 'init' node on the first pass, 'inc' node on later passes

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
            if (!ValidateExecute(context, (this.NumChildren >= 4), out newNode, out rtrnValue))
                return AstExecResult.Error;

            // The init/inc value is used only for its side effect. Popping it here keeps the stack
            // balanced before the condition is read.
            context.PopParam(this);	// Discard result from 'init'/'inc' node

            if (ToBoolean(context.PopParam(this)))	// Evaluate result from 'exp' node
            {
                // Condition is still true, loop...
                return this.PushNode(Children[3], true, out newNode);
            }

            return AstExecResult.Ok;
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstSimpleForLoop

    /// <summary>
    /// An AST on encapsulating a "Loop SFor" keyword
    /// </summary>
    public class AstSimpleForLoop : AstLoop
    {
        #region AstLoop virtual properties

        /// <summary>
        /// Gets the loop type
        /// </summary>
        /// <value>The type of the loop.</value>
        public override AstLoopType LoopType
        {
            get { return AstLoopType.SimpleFor; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the variable node, if any.
        /// </summary>
        /// <value>The variable node.</value>
        public AstNode VarNode
        {
            // Child order is variable, min, max, step, body. Step always exists because the
            // constructors fill in a default.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        /// <summary>
        /// Gets the min value node, if any.
        /// </summary>
        /// <value>The min node.</value>
        public AstNode MinNode
        {
            get { return (this.NumChildren <= 1) ? null : Children.First.Next; }
        }

        /// <summary>
        /// Gets the max value node, if any.
        /// </summary>
        /// <value>The max node.</value>
        public AstNode MaxNode
        {
            get { return (this.NumChildren <= 2) ? null : Children.First.Next.Next; }
        }

        /// <summary>
        /// Gets the step value node, if any.
        /// </summary>
        /// <value>The step node.</value>
        public AstNode StepNode
        {
            get { return (this.NumChildren <= 3) ? null : Children.First.Next.Next.Next; }
        }

        /// <summary>
        /// Gets the execution node, if any.
        /// </summary>
        /// <value>The execution node.</value>
        public AstNode ExecNode
        {
            get { return (this.NumChildren <= 4) ? null : Children.First.Next.Next.Next.Next; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstSimpleForLoop"/> class.
        /// </summary>
        public AstSimpleForLoop()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstSimpleForLoop"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" /> flags.</param>
        public AstSimpleForLoop(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstSimpleForLoop"/> class.
        /// </summary>
        /// <param name="varNode">The variable that is set with each loop.</param>
        /// <param name="minNode">The min value.</param>
        /// <param name="maxNode">The max value.</param>
        /// <param name="stepNode">The step value.</param>
        public AstSimpleForLoop(AstNode varNode, AstNode minNode, AstNode maxNode, AstNode stepNode)
        {
            // The step is optional, but the variable, min and max are required.
            if (varNode != null && minNode != null && maxNode != null)
            {
                Children.Add(varNode);
                Children.Add(minNode);
                Children.Add(maxNode);
                if (stepNode != null)
                {
                    Children.Add(stepNode);
                }
                else
                {
                    // A missing step defaults to the number 1, so later code can always index the
                    // step child.
                    AstNumber node  = new AstNumber("1");
                    Children.Add(node);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstSimpleForLoop"/> class.
        /// </summary>
        /// <param name="varNode">The variable that is set with each loop.</param>
        /// <param name="minNode">The min value.</param>
        /// <param name="maxNode">The max value.</param>
        /// <param name="stepNode">The step value.</param>
        /// <param name="execNode">Execution node.</param>
        public AstSimpleForLoop(AstNode varNode, AstNode minNode, AstNode maxNode, AstNode stepNode, AstNode execNode)
        {
            if (varNode != null && minNode != null && maxNode != null)
            {
                Children.Add(varNode);
                Children.Add(minNode);
                Children.Add(maxNode);
                if (stepNode != null)
                {
                    Children.Add(stepNode);
                }
                else
                {
                    AstNumber node  = new AstNumber("1");
                    Children.Add(node);
                }
                if (execNode != null)
                    Children.Add(execNode);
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
            AstSimpleForLoop cloned = new AstSimpleForLoop();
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
            if (this.NumChildren < 5)
                return false;

            // Max is pushed before min/step, so Execute pops min (first pass) or step (later
            // passes) first, and max last.
            context.PushParam(this, Children[2]);	// Pre-eval 'max' node

            // NOTE: business with ExecLoop being 1 or 3 is a hack
            context.PushParam(this, Children[(loop ? 3 : 1)]);	// Pre-eval 'min' node on the first pass, 'step' node on later passes

            // The loop variable gets set the very first pass
            Children[0].PreExecute(context, loop);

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
            if (!ValidateExecute(context, (this.NumChildren >= 5), out newNode, out rtrnValue))
                return AstExecResult.Error;

            AstNode varNode     = Children.First;
            // The first child must be a variable to be assigned. Any other node is a malformed
            // tree.
            if (varNode.Type != AstType.Variable)
            {
                Debug.Assert(false);
                return AstExecResult.Error;
            }


            AseVarRef varRef	= ((AstVariable)varNode).EvaluateAsRef(context, true) as AseVarRef;
            if (varRef == null)
                return AstExecResult.Error;
            AseVariable loopVar = varRef.Var;

            if (!loop)
            {
                // Do the actual assignment
                // (Done here instead of PreExecute because we don't know what "local" to assign to until we are executing.)
                varRef.SetValue(context.PopParam(this));
                // The reference is re-read after assignment, because SetValue may leave varRef
                // pointing at a different variable object.
                loopVar	= varRef.Var;
            }
            else
            {
                // On later passes the popped value is the step, evaluated fresh on each pass.
                object step     = context.PopParam(this);

                Debug.Assert(loopVar.Value != null);
                if (loopVar.Value == null)
                    return AstExecResult.Error;

                // Add the step value
                if (loopVar.Value is double)
                {
                    // Numeric variables add the step. For example, 1 with step 2 gives 3.
                    loopVar.Value = ToDouble(loopVar.Value) + ToDouble(step);
                }
                else
                {
                    // Non-double values are concatenated with the step as text. For example, "a"
                    // with step "b" gives "ab".
                    loopVar.Value = string.Concat(loopVar.Value, step);
                }
            }

            // Figure out what the max value is (NOTE: Should be done before comparison)
            object max	= context.PopParam(this);

            // The comparison includes max. Min 1, max 3, step 1 runs the body for 1, 2 and 3.
            if (context.Compare(loopVar.Value, max) <= 0)
            {
                // The body is the fifth child. It is pushed with true so control returns here for
                // the next step.
                return this.PushNode(Children[4], true, out newNode);
            }

            return AstExecResult.Ok;
        }

        #endregion

        #endregion
    }
    #endregion
}
