using System;
using System.Drawing;

namespace PelteMex.AseCore.Ast
{
    #region AstKeyword

    /// <summary>
    /// An AST base class encapsulating a keyword.
    /// </summary>
    public abstract class AstKeyword : AstNode
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node color.
        /// </summary>
        /// <value>The color.</value>
        public override Color Color
        {
            // Every keyword subclass shares this color unless it overrides it.
            get { return AstNode.KeywordColor; }
        }

        #endregion
    }

    #endregion

    #region AstIf

    /// <summary>
    /// An AST node encapsulating an "If" or "If/Else" construct
    /// </summary>
    public class AstIf : AstKeyword
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.If; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "IF"; }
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
        /// Gets the expression node, if any.
        /// </summary>
        /// <value>The expression node.</value>
        public AstNode ExpressionNode
        {
            // Child order is fixed: condition, true branch, then an optional false branch. The
            // three accessors below depend on that order.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        /// <summary>
        /// Gets the true node, if any.
        /// </summary>
        /// <value>The true node.</value>
        public AstNode TrueNode
        {
            get { return (this.NumChildren <= 1) ? null : Children.First.Next; }
        }

        /// <summary>
        /// Gets the false node, if any.
        /// </summary>
        /// <value>The false node.</value>
        public AstNode FalseNode
        {
            get { return (this.NumChildren <= 2) ? null : Children.First.Next.Next; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstIf"/> class.
        /// </summary>
        public AstIf()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstIf"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstIf(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstIf"/> class.
        /// </summary>
        /// <param name="expNode">Expression node, or <c>null</c></param>
        /// <param name="trueNode">True node, or <c>null</c></param>
        public AstIf(AstNode expNode, AstNode trueNode)
        {
            // Both the condition and the true branch are required. If either is null, the node is
            // left childless, and PreExecute and Execute then fail their child-count checks.
            if (expNode != null && trueNode != null)
            {
                Children.Add(expNode);
                Children.Add(trueNode);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstIf"/> class.
        /// </summary>
        /// <param name="expNode">Expression node, or <c>null</c></param>
        /// <param name="trueNode">True node, or <c>null</c></param>
        /// <param name="falseNode">False node, or <c>null</c></param>
        public AstIf(AstNode expNode, AstNode trueNode, AstNode falseNode)
        {
            if (expNode != null && trueNode != null)
            {
                Children.Add(expNode);
                Children.Add(trueNode);
                // The false branch is added only when the first two exist, so it can never end up
                // in the condition's slot.
                if (falseNode != null)
                    Children.Add(falseNode);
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
            AstIf cloned = new AstIf();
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
            if (context == null || this.NumChildren < 2)
                return false;

            // Only the condition is pre-evaluated, and Execute pops exactly one value for it.
            // Pushes and pops must stay paired, or later nodes would read the wrong parameter.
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
            // Two children are required, matching PreExecute. Without the else branch there is
            // nothing after the true branch.
            if (!ValidateExecute(context, ((this.NumChildren >= 2)), out newNode, out rtrnValue))
                return AstExecResult.Error;

            AstNode node     = Children.First;

            // Evaluate the result
            bool result = ToBoolean(context.PopParam(this));
            // The true branch is always the second child.
            node    = node.Next;
            if (!result)
            {
                // With no third child this becomes null, so a false condition pushes no branch.
                node    = node.Next;
            }

            // The chosen branch is stepped into with false, as a first pass rather than a loop
            // re-entry.
            return this.PushNode(node, false, out newNode);
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstElseIf

    /// <summary>
    /// An AST node encapsulating an "ElseIf" construct
    /// </summary>
    public class AstElseIf : AstIf
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            // ElseIf reuses all of AstIf's child layout and execution logic. Only its type and
            // display string differ.
            get { return AstType.ElseIf; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "ELSEIF"; }
        }
        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElseIf"/> class.
        /// </summary>
        public AstElseIf()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElseIf"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstElseIf(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElseIf"/> class.
        /// </summary>
        /// <param name="expNode">Expression node, or <c>null</c></param>
        /// <param name="trueNode">True node, or <c>null</c></param>
        public AstElseIf(AstNode expNode, AstNode trueNode)
            : base(expNode, trueNode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElseIf"/> class.
        /// </summary>
        /// <param name="expNode">Expression node, or <c>null</c></param>
        /// <param name="trueNode">True node, or <c>null</c></param>
        /// <param name="falseNode">False node, or <c>null</c></param>
        public AstElseIf(AstNode expNode, AstNode trueNode, AstNode falseNode)
            : base(expNode, trueNode, falseNode)
        {
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            // This must build an AstElseIf rather than call base.Clone, or the clone would turn
            // back into a plain If.
            AstElseIf cloned = new AstElseIf();
            DoClone(cloned);

            return cloned;
        }

        #endregion

        #endregion
    }
    #endregion

    #region AstElse

    /// <summary>
    /// An AST node encapsulating an "Else" construct
    /// </summary>
    public class AstElse : AstKeyword
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.Else; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "ELSE"; }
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
        /// Gets the execution node, if any.
        /// </summary>
        /// <value>The execution node.</value>
        public AstNode ExecNode
        {
            // Else has no condition, so its single child is the code to run.
            get { return (this.NumChildren <= 0) ? null : Children.First; }
        }

        #endregion

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElse"/> class.
        /// </summary>
        public AstElse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElse"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstElse(AstFlag flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstElse"/> class.
        /// </summary>
        /// <param name="execNode">Execution node.</param>
        public AstElse(AstNode execNode)
        {
            if (execNode != null)
                Children.Add(execNode);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstElse cloned = new AstElse();
            DoClone(cloned);

            return cloned;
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
            // An Else without a body is an error, not a no-op.
            if (!ValidateExecute(context, (this.NumChildren >= 1), out newNode, out rtrnValue))
                return AstExecResult.Error;

            return this.PushNode(Children.First, false, out newNode);
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstRandom

    /// <summary>
    /// An AST node encapsulating a "Random" construct
    /// </summary>
    public class AstRandom : AstKeyword
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.Random; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "RANDOM"; }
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

        #region Public methods

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AstRandom"/> class.
        /// </summary>
        public AstRandom()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstRandom"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstRandom(AstFlag flags)
        {
            this.Flags = flags;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstRandom cloned = new AstRandom();
            DoClone(cloned);

            return cloned;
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
            if (!ValidateExecute(context, (this.NumChildren >= 1), out newNode, out rtrnValue))
                return AstExecResult.Error;

            int choiceCount = Children.Count;
            // A trailing End node closes the scope and is not a choice, so it is left out of the
            // count. For example, three options plus End gives choiceCount = 3, so the pick is 0..2.
            if (Children.Last.Type == AstType.End)
                --choiceCount;

            // Random.Next(choiceCount) returns 0..choiceCount-1, so the chosen child index always stays below the
            // excluded End.
            int rand    = context.Random.Next(choiceCount);

            return this.PushNode(Children[rand], false, out newNode);
        }
        #endregion

        #endregion
    }
    #endregion

    #region AstOption

    /// <summary>
    /// An AST node for an option within a menu.
    /// </summary>
    public class AstOption : AstBlock
    {
        #region AstNode virtual properties

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The type of the node.</value>
        public override AstType Type
        {
            get { return AstType.Option; }
        }

        /// <summary>
        /// Gets the node as a string.
        /// </summary>
        /// <value>The node string.</value>
        public override string NodeString
        {
            get { return "OPTION"; }
        }

        /// <summary>
        /// Gets the node color.
        /// </summary>
        /// <value>The color.</value>
        public override Color Color
        {
            // An option is a block but is drawn in the keyword color, unlike a plain block.
            get { return AstNode.KeywordColor; }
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
        /// Initializes a new instance of the <see cref="AstOption"/> class.
        /// </summary>
        public AstOption()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AstOption"/> class.
        /// </summary>
        /// <param name="flags">The <see cref="AstFlag" />s</param>
        public AstOption(AstFlag flags)
        {
            this.Flags = flags;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Create a cloned copy of this node and all child nodes
        /// </summary>
        /// <returns>A cloned copy of the nodes.</returns>
        public override AstNode Clone()
        {
            AstOption cloned = new AstOption();
            DoClone(cloned);

            return cloned;
        }
        #endregion

        #endregion
    }
    #endregion
}
