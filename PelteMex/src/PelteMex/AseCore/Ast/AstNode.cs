/*
 * Base class for nodes of the script syntax tree. It supplies default properties for type,
 * precedence, associativity and execution that subclasses override, bit-flag helpers, a walk up
 * the parent chain to the enclosing script block, and conversion helpers that return defaults on
 * bad input. The static Factory methods map a token type and its text to the matching node
 * subclass, and ComparePrecendence decides between two operator nodes by precedence and
 * associativity. Cloning creates the subclass instance and then calls DoClone, which copies Flags
 * and the tree data handled by the base class.
 */
using System;
using System.Drawing;
using System.Xml.XPath;
using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AstNode : TreeListNode <AstNode>
    {
        #region Constants

        /// <summary>
        /// Precedence levels, where a higher number binds tighter. Modulus shares its level with
        /// multiply and divide.
        /// </summary>
        protected const int FUNCTION_PRECEDENCE = 30;
        protected const int ARRAYINDEX_PRECEDENCE = 21;
        protected const int VARIABLE_PRECEDENCE = 20;
        protected const int UNARY_PRECEDENCE = 10;
        protected const int EXP_PRECEDENCE = 9;
        protected const int MOD_PRECEDENCE = 8;
        protected const int MULDIV_PRECEDENCE = 8;
        protected const int ADDSUB_PRECEDENCE = 7;
        protected const int COMPARE_PRECEDENCE = 6;
        protected const int EQUAL_PRECEDENCE = 5;
        protected const int AND_PRECEDENCE = 4;
        protected const int OR_PRECEDENCE = 3;
        protected const int ASSIGNMENT_PRECEDENCE = 2;
        protected const int LITERAL_PRECEDENCE = 0;

        #endregion Constants

         #region Data Members

         /// <summary>
         /// Bit flags tested with HasFlag and HasAllFlags.
         /// </summary>
         public AstFlag Flags;

         #endregion Data Members

         #region Properties

         public virtual AstType Type
         {
             get
             {
                 return AstType.None;
             }
         }
         public virtual string NodeString
         {
             get
             {
                 return "";
             }
         }
         public virtual bool CanStep
         {
             get
             {
                 return false;
             }
         }
         /// <summary>
         /// Defaults to the lowest level, which literals use.
         /// </summary>
         public virtual int Precedence
         {
             get
             {
                 return LITERAL_PRECEDENCE;
             }
         }
         public virtual AstAssociativity Associativity
         {
             get
             {
                 return AstAssociativity.None;
             }
         }
         public virtual int NumOperands
         {
             get
             {
                 return 0;
             }
         }
         public virtual Color Color
         {
             get
             {
                 return AstNode.DefaultColor;
             }
         }
         public virtual AseTokenType TokenType
         {
             get
             {
                 return AseTokenType.None;
             }
         }
         public virtual bool CanExecute
         {
             get
             {
                 return false;
             }
         }
         public virtual bool IsExecutableBlock
         {
             get
             {
                 return false;
             }
         }
         public virtual bool IsEndableBlock
         {
             get
             {
                 return false;
             }
         }
         #endregion Properties

        #region Construction

        /// <summary>
        /// A LineNumber of -1 means no source line; TextLine then asks the script block for line
        /// -1.
        /// </summary>
        public AstNode()
        {
            LineNumber = -1;
        }

        public AstNode(int lineNumber)
        {
            LineNumber = lineNumber;
        }

        #endregion Construction

        #region AstNode Methods

        /// <summary>
        /// The default does nothing and returns false.
        /// </summary>
        public virtual bool PreExecute(IAstExecContext context, bool loop)
        {
            return false;
        }

        /// <returns> paramter loop is ignored if newNode is null </returns>
        public virtual AstExecResult Execute(IAstExecContext context, bool loop, out AstNode newNode, out object rtrnValue)
        {
            // Default execution does nothing: there is no node to push and no value.
            newNode = null;
            rtrnValue = null;
            return AstExecResult.Ok;
        }

        /// <returns> null if Not Evaluatable</returns>
        public virtual object Evaluate(IAstExecContext context)
        {
            return null;
        }

        public virtual void IncOperandCount()
        { }

        public virtual void DecOperandCount()
        { }

        #endregion AstNode Methods

        #region Properties

        public int LineNumber { get; set; }

        /// <summary>
        /// Walks from this node up through Parent and returns the first AstScriptBlock, which can
        /// be this node itself. Returns null when there is none.
        /// </summary>
        public AstScriptBlock ScriptNode
        {
            get
            {
                AstNode node = this;
                AstScriptBlock retNode = null;
                while (node != null)
                {
                    retNode = node as AstScriptBlock;
                    if (retNode != null)
                    {
                        break;
                    }
                    node = node.Parent;
                }
                return retNode;
            }
        }
        /// <summary>
        /// Null when the node is not under a script block.
        /// </summary>
        public string TextLine
        {
            get
            {
                AstScriptBlock scriptNode = ScriptNode;
                return scriptNode != null ? scriptNode.GetScriptLine(LineNumber) : null;
            }
        }

        #endregion Properties

        #region AstNode Methods

        /// <summary>
        /// True when any bit of flag is set. For Flags = A|B, HasFlag(A|C) is true while
        /// HasAllFlags(A|C) is false.
        /// </summary>
        public bool HasFlag(AstFlag flag)
        {
            //if none of the specified flag bits are set, return false
            if ((Flags & flag) == AstFlag.None)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only when every bit of flags is set, so an empty mask always gives true.
        /// </summary>
        public bool HasAllFlags(AstFlag flags)
        {
            //if any specified flag bits are not set, return false
            if ((Flags & flags) != flags)
            {
                return false;
            }
            return true;
        }
        public void AddFlag(AstFlag flag)
        {
            Flags |= flag;
        }

        /// <summary>
        /// Returns 1 when this node must wait above the node on the left (otherNode). That is the
        /// case when this node binds tighter, or when the precedences are equal and both nodes are
        /// right-associative. Otherwise it returns 0, and otherNode is reduced first.
        /// </summary>
        public int ComparePrecendence(AstNode otherNode)
        {
            /*  For this case, otherNode is on the left side of us (like a stack)
            *        This Node    Other Node   Result
            *        EXP          EXP          1 this node waits
            *        EXP          *,/          1
            *        EXP          +,-          1
            *        *,/          EXP          0 otherNode must go
            *        *,/          *,/          0
            *        *,/          +,-          1
            *        +,-          EXP          0
            *        +,-          *,/          0
            *        +,-          +,-          0
            */
            int result = 1;
            if (Precedence > otherNode.Precedence)
            {
                result = 1;
            }
            else if (Precedence < otherNode.Precedence)
            {
                result = 0;
            }
            else
            { // Both are equal
                // Equal precedence waits only when both nodes are right-associative. Any other
                // pair, including one with no associativity, reduces otherNode first.
                if ((Associativity == AstAssociativity.Right) &&
                 (otherNode.Associativity == AstAssociativity.Right))
                {
                    result = 1;
                }
                else
                {   // equal precedences with left associativity  
                    result = 0;
                }
            }
            return result;
        }

        #endregion AstNode Methods

        /// <summary>
        /// Shared, mutable colors, one per kind of token. The base Color property returns
        /// DefaultColor.
        /// </summary>
        public static Color DefaultColor = Color.Black;
        public static Color DelimiterColor = Color.Black;
        public static Color CommentColor = Color.Purple;
        public static Color KeywordColor = Color.Blue;
        public static Color FunctionColor = Color.Black;
        public static Color VariableColor = Color.Red;
        public static Color LiteralStringColor = Color.Green;
        public static Color LiteralNumberColor = Color.Green;
        public static Color LiteralConstantColor = Color.Blue;
        public static Color OperatorColor = Color.DarkCyan;

        #region Factory Methods

        /// <summary>
        /// Calls the overload below with allowUnary false, so + and - always become binary
        /// operators.
        /// </summary>
        public static AstNode Factory(AseTokenType type, string tokenVal)
        {
            return Factory(type, tokenVal, false);
        }
        /// <summary>
        /// Maps a token to a new node. With allowUnary, a minus gives AstNegate and a plus gives
        /// null, so a unary plus produces no node; without it they give AstSubtract and AstAdd.
        /// Words go to the string overload, and any type not listed becomes a plain AstToken.
        /// </summary>
        public static AstNode Factory(AseTokenType type, string tokenVal, bool allowUnary)
        {
            if (type == AseTokenType.Not)
            {
                return new AstNot();
            }
            else if (type == AseTokenType.Exponent)
            {
                return new AstExponent();
            }
            else if (type == AseTokenType.Modulus)
            {
                return new AstModulus();
            }
            else if (type == AseTokenType.Multiply)
            {
                return new AstMultiply();
            }
            else if (type == AseTokenType.Divide)
            {
                return new AstDivide();
            }
            else if (type == AseTokenType.Add)
            {
                return allowUnary ? (AstNode)null : (AstNode)new AstAdd();
            }
            else if (type == AseTokenType.Subtract)
            {
                return allowUnary ? (AstNode)new AstNegate() : (AstNode)new AstSubtract();
            }
            else if (type == AseTokenType.Equal)
            {
                return new AstEqual();
            }
            else if (type == AseTokenType.LessThan)
            {
                return new AstLessThan();
            }
            else if (type == AseTokenType.GreaterThan)
            {
                return new AstGreaterThan();
            }
            else if (type == AseTokenType.Numeric)
            {
                return new AstNumber(tokenVal);
            }
            else if (type == AseTokenType.String)
            {
                return new AstString(tokenVal);
            }
            else if (type == AseTokenType.LeftBracket)
            {
                return new AstArrayIndex();
            }
            else if (type == AseTokenType.RightBrace)
            {
                return new AstDynamicVariable();
            }
            else if (type == AseTokenType.Word)
            {
                return Factory(tokenVal);
            }
            else
            {
                return new AstToken(type);
            }
        }
        /// <summary>
        /// Compares without case. "true" and "yes" give AstTrue, "false" and "no" give AstFalse,
        /// and "null", "AND", "OR" and "NOT" give their own nodes. Any other word becomes an
        /// AstVariable named by the text.
        /// </summary>
        public static AstNode Factory(string tokenVal)
        {
            if (String.Equals(tokenVal, "true", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(tokenVal, "yes", StringComparison.OrdinalIgnoreCase))
            {
                return new AstTrue();
            }
            else if (String.Equals(tokenVal, "false", StringComparison.OrdinalIgnoreCase) ||
                     String.Equals(tokenVal, "no", StringComparison.OrdinalIgnoreCase))
            {
                return new AstFalse();
            }
            else if (String.Equals(tokenVal, "null", StringComparison.OrdinalIgnoreCase))
            {
                return new AstNull();
            }
            else if (String.Equals(tokenVal, "AND", StringComparison.OrdinalIgnoreCase))
            {
                return new AstAnd();
            }
            else if (String.Equals(tokenVal, "OR", StringComparison.OrdinalIgnoreCase))
            {
                return new AstOr();
            }
            else if (String.Equals(tokenVal, "NOT", StringComparison.OrdinalIgnoreCase))
            {
                return new AstNot();
            }
            else
            {
                return new AstVariable(tokenVal);
            }
        }

        #endregion Factory Methods

        #region Cloning Methods

        /// <summary>
        /// Subclasses follow the same pattern: they create their own type, then call DoClone to
        /// copy the shared state.
        /// </summary>
        public override AstNode Clone()
        {
            AstNode retNode = new AstNode();
            DoClone(retNode);
            return retNode;
        }
        /// <summary>
        /// Copies Flags, then lets the base class copy its tree data. A null destination is
        /// ignored.
        /// </summary>
        protected virtual void DoClone(AstNode destNode)
        {
            AstNode newNode = destNode as AstNode;
            if (newNode == null)
            {
                return;
            }
            newNode.Flags = this.Flags;
            base.DoClone(destNode);
        }
        #endregion  Cloning Methods

        #region Protected Methods
        /// <summary>
        /// Refuses a null node, or an executable block with no children, by returning Error.
        /// Otherwise it hands the node back with PushBlockLoop when isLoop is set, or PushBlock
        /// when it is not.
        /// </summary>
        protected AstExecResult PushNode(AstNode node, bool isLoop, out AstNode newNode)
        {
            if ((node == null) || (node.IsExecutableBlock && (node.NumChildren <= 0)))
            {
                newNode = null;
                return AstExecResult.Error;
            }
            newNode = node;
            return isLoop ? AstExecResult.PushBlockLoop : AstExecResult.PushBlock;
        }

        /// <summary>
        /// Clears both outputs first so callers can return at once. Returns false when the context
        /// is null or condition is false.
        /// </summary>
        protected bool ValidateExecute(IAstExecContext context, bool condition, out AstNode newNode, out object rtrnValue)
        {
            newNode = null;
            rtrnValue = null;
            if ((context == null) || !condition)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only double, float and int count, so long or decimal values give false.
        /// </summary>
        protected bool IsNumberType(object obj)
        {
            return (obj is double || obj is float || obj is int);
        }

        protected double ToDouble(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            try
            {
                return Convert.ToDouble(obj);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Null, or anything Convert.ToInt32 rejects, gives 0. "12" gives 12, "abc" gives 0, and
        /// 2.5 gives 2 because Convert rounds halves to even.
        /// </summary>
        protected int ToInt(object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(obj);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Null, or anything Convert.ToBoolean rejects, gives false. So "yes" gives false, while
        /// "True" gives true.
        /// </summary>
        protected bool ToBoolean(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                return Convert.ToBoolean(obj);
            }
            catch
            {
                return false;
            }
        }

        #endregion Protected Methods
    }

    /// <summary>
    /// Generic node for a token type that has no dedicated node class; its NodeString is the enum
    /// name.
    /// </summary>
    public class AstToken : AstNode
    {
        public AseTokenType _type;

        public override AstType Type
        {
            get
            {
                return AstType.Token;
            }
        }
        public override AseTokenType TokenType
        {
            get
            {
                return _type;
            }
        }
        public override string NodeString
        {
            get
            {
                return _type.ToString();
            }
        }
        public AstToken(AseTokenType type)
        {
            _type = type;
        }

        public override AstNode Clone()
        {
            AstToken retNode = new AstToken(_type);
            DoClone(retNode);
            return retNode;
        }
    }
    /// <summary>
    /// Node for an opening bracket, with a precedence just above that of variables.
    /// </summary>
    public class AstArrayIndex : AstNode
    {
        public override AstType Type
        {
            get
            {
                return AstType.ArrayIndex;
            }
        }
        public override int Precedence
        {
            get
            {
                return ARRAYINDEX_PRECEDENCE;
            }
        }

        public AstArrayIndex()
        {
        }
        public override AstNode Clone()
        {
            AstArrayIndex newOne = new AstArrayIndex();
            DoClone(newOne);
            return newOne;
        }
    }
}
