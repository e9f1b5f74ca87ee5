using System;
using PelteMex.Core;
using PelteMex.AseCore.Engine;

namespace PelteMex.AseCore.Ast
{
	/// <summary>
	/// Base for all operators. It defaults to left associativity, which AstExponent overrides.
	/// </summary>
	public abstract class AstOperator : AstNode
	{
		public override AstType Type {
			get { return AstType.Operator; }
		}
		
		public override System.Drawing.Color Color {
			get { return OperatorColor; }
		}
		
		public override AstAssociativity Associativity {
			get { return AstAssociativity.Left; }
		}
		
		public virtual AstOperatorType OpType {
			get { return AstOperatorType.Unknown; }
		}
		
		public AstOperator()
		{
		}
	}
	
	public abstract class AstUnaryOperator : AstOperator
	{
		/// <summary>
		/// The operand is the first child. This returns null when the operator was built without
		/// one.
		/// </summary>
		public AstNode TargetNode {
			get {
				if (NumChildren <= 0)
					return null;
				
				return Children.First;
			}
		}
		
		public AstUnaryOperator()
		{
		}
		
		/// <summary>
		/// A null operand is not added. The operator then has no children, so PreExecute and
		/// GetOneParam report failure.
		/// </summary>
		public AstUnaryOperator(AstNode expNode)
		{
			if (expNode != null)
				Children.Add(expNode);
		}
	}
	
	public abstract class AstPrefixOperator : AstUnaryOperator
	{
		public override AstOperatorType OpType {
			get { return AstOperatorType.Prefix; }
		}
		
		public AstPrefixOperator()
		{
		}
		
		public AstPrefixOperator(AstNode expNode)
			: base(expNode)
		{
		}
		
		/// <summary>
		/// Pushes the single operand. With no child it pushes nothing and returns false.
		/// </summary>
		public override bool PreExecute(IAstExecContext context, bool loop)
		{
			if (NumChildren < 1)
				return false;
			
			context.PushParam(this, Children[0]);
			return true;
		}
		
		/// <summary>
		/// Must pair with PreExecute. It pops exactly as many values as were pushed: one when an
		/// operand exists and none otherwise, so pushes and pops on the context stay balanced.
		/// </summary>
		protected bool GetOneParam(IAstExecContext context, out object obj)
		{
			if (NumChildren < 1)
			{
				obj = null;
				return false;
			}
				
			obj = context.PopParam(this);
			return true;
		}
	}
	
	public abstract class AstPostfixOperator : AstUnaryOperator
	{
		public override AstOperatorType OpType {
			get { return AstOperatorType.Postfix; }
		}
		
		public AstPostfixOperator()
		{
		}
		
		public AstPostfixOperator(AstNode expNode)
			: base(expNode)
		{
		}
	}
	
	public abstract class AstBinaryOperator : AstOperator
	{
		public override AstOperatorType OpType {
			get { return AstOperatorType.Binary; }
		}
		
		public AstNode LhNode {
			get {
				if (NumChildren <= 0)
					return null;
				return Children.First;
			}
		}
		
		/// <summary>
		/// Reached through the left node's sibling link rather than by index.
		/// </summary>
		public AstNode RhNode {
			get {
				if (NumChildren <= 1)
					return null;
				return LhNode.Next;
			}
		}
		
		public AstBinaryOperator()
		{
		}
		
		/// <summary>
		/// Both operands are added or neither is. If either is null, the operator stays empty and
		/// GetTwoParams later returns 0.
		/// </summary>
		public AstBinaryOperator(AstNode expNode1, AstNode expNode2)
		{
			if (expNode1 != null && expNode2 != null)
			{
				Children.Add(expNode1);
				Children.Add(expNode2);
			}
		}
		
		/// <summary>
		/// Pushes the right child first and the left child last. GetTwoParams then pops the left
		/// value into obj1 and the right value into obj2, so this order and that one must change
		/// together. A node with a single child pushes only that child.
		/// </summary>
		public override bool PreExecute(IAstExecContext context, bool loop)
		{
			if (NumChildren <= 0)
				return false;
			
			if (NumChildren > 1)
			{
				context.PushParam(this, Children[1]);
			}
			
			context.PushParam(this, Children[0]);
			return true;
		}
		
		// Return the number of params paired: 0 = error
		protected int GetTwoParams(IAstExecContext context, out object obj1, out object obj2)
		{
			// The count follows NumChildren, not what was pushed. No children gives 0 with both
			// outs null. One child gives 1 with obj2 null. Two or more children give 2, with two
			// pops.
			if (NumChildren < 1)
			{
				obj1 = obj2 = null;
				return 0;
			}
			
			obj1 = context.PopParam(this);
			if (NumChildren == 1)
			{
				obj2 = null;
				return 1;
			}
			
			obj2 = context.PopParam(this);
			return 2;
		}
	}
	
	/// <summary>
	/// Comparisons pass the ordering to context.Compare and turn its result into a bool in
	/// DoCompare. The base precedence of 6 sits above AND (4) and below + and - (7). The equality
	/// operators lower it to 5, just under the ordering comparisons.
	/// </summary>
	public abstract class AstCompare : AstBinaryOperator
	{
		public override int Precedence {
			get { return 6; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstCompare()
		{
		}
		
		public AstCompare(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		/// <summary>
		/// Subclasses read result as negative, zero or positive for left below, equal to or above
		/// right. This default makes any comparison false.
		/// </summary>
		protected virtual bool DoCompare(int result)
		{
			return false;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			// A missing operand makes any comparison false, without calling Compare.
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return false;
			}
			
			return DoCompare(context.Compare(obj1, obj2));
		}
	}
	
	public class AstEqual : AstCompare
	{
		public override string NodeString {
			get { return "="; }
		}
		
		public override int Precedence {
			get { return 5; }
		}
		
		public AstEqual()
		{
		}
		
		public AstEqual(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstEqual op = new AstEqual();
			DoClone(op);
			return op;
		}
		
		/// <summary>
		/// Only zero counts as equal; a nonzero result of either sign gives false.
		/// </summary>
		protected override bool DoCompare(int result)
		{
			if (result != 0)
				return false;
			
			return true;
		}
	}
	
	public class AstNotEqual : AstCompare
	{
		public override string NodeString {
			get { return "!="; }
		}
		
		public override int Precedence {
			get { return 5; }
		}
		
		public AstNotEqual()
		{
		}
		
		public AstNotEqual(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstNotEqual op = new AstNotEqual();
			DoClone(op);
			return op;
		}
		
		protected override bool DoCompare(int result)
		{
			if (result == 0)
				return false;
			
			return true;
		}
	}
	
	public class AstLessThan : AstCompare
	{
		public override string NodeString {
			get { return "<"; }
		}
		
		public AstLessThan()
		{
		}
		
		public AstLessThan(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstLessThan op = new AstLessThan();
			DoClone(op);
			return op;
		}
		
		protected override bool DoCompare(int result)
		{
			if (result >= 0)
				return false;
			
			return true;
		}
	}
	
	public class AstGreaterThan : AstCompare
	{
		public override string NodeString {
			get { return ">"; }
		}
		
		public AstGreaterThan()
		{
		}
		
		public AstGreaterThan(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstGreaterThan op = new AstGreaterThan();
			DoClone(op);
			return op;
		}
		
		protected override bool DoCompare(int result)
		{
			if (result <= 0)
				return false;
			
			return true;
		}
	}
	
	public class AstLessThanOrEqual : AstCompare
	{
		public override string NodeString {
			get { return "<="; }
		}
		
		public AstLessThanOrEqual()
		{
		}
		
		public AstLessThanOrEqual(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstLessThanOrEqual op = new AstLessThanOrEqual();
			DoClone(op);
			return op;
		}
		
		protected override bool DoCompare(int result)
		{
			if (result > 0)
				return false;
			
			return true;
		}
	}
	
	public class AstGreaterThanOrEqual : AstCompare
	{
		public override string NodeString {
			get { return ">="; }
		}
		
		public AstGreaterThanOrEqual()
		{
		}
		
		public AstGreaterThanOrEqual(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstGreaterThanOrEqual op = new AstGreaterThanOrEqual();
			DoClone(op);
			return op;
		}
		
		protected override bool DoCompare(int result)
		{
			if (result < 0)
				return false;
			
			return true;
		}
	}
	
	public class AstAnd : AstBinaryOperator
	{
		public override string NodeString {
			get { return "AND"; }
		}
		
		public override int Precedence {
			get { return 4; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstAnd()
		{
		}
		
		public AstAnd(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstAnd op = new AstAnd();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			// Fewer than two operands yields false rather than an error.
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return false;
			}
            

            // The left value decides the mode. For numeric or boolean left values, both sides go
            // through ToBoolean. For any other left value the result only checks that both values
            // are non-null, so a right side of 0 or false still counts as true.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return  ToBoolean( obj1 ) && ToBoolean( obj2 );
            else
                return obj1 != null && obj2 != null;
		}
	}
	
	public class AstOr : AstBinaryOperator
	{
		public override string NodeString {
			get { return "OR"; }
		}
		
		public override int Precedence {
			get { return 3; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstOr()
		{
		}
		
		public AstOr(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstOr op = new AstOr();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return false;
			}
			
            // Uses the same left-value rule as AND: ToBoolean on both sides for numbers and
            // booleans, otherwise true when either value is non-null.
            if( IsNumberType( obj1 ) || obj1 is bool )
			    return  ToBoolean( obj1 ) || ToBoolean( obj2 );
            else
                return obj1 != null || obj2 != null;
		}
	}
	
	public class AstNot : AstPrefixOperator
	{
		public override string NodeString {
			get { return "!"; }
		}
		
		public override int Precedence {
			get { return 10; }
		}
		
		public override int NumOperands {
			get { return 1; }
		}
		
		public AstNot()
		{
		}
		
		public AstNot(AstNode expNode)
			: base(expNode)
		{
		}
		
		public override AstNode Clone()
		{
			AstNot op = new AstNot();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj;
			
			// With no operand the result is null, not false.
			if (!GetOneParam(context, out obj))
			{
				return null;
			}

            // A value that is neither numeric nor boolean comes back exactly as it went in,
            // without being negated.
            if ( IsNumberType( obj ) || obj is bool )
			    return !ToBoolean( obj );
            else
                return obj;
		}
	}
	
	public class AstNegate : AstPrefixOperator
	{
		public override string NodeString {
			get { return "-"; }
		}
		
		public override int Precedence {
			get { return 10; }
		}
		
		public override int NumOperands {
			get { return 1; }
		}
		
		public AstNegate()
		{
		}
		
		public AstNegate(AstNode expNode)
			: base(expNode)
		{
		}
		
		public override AstNode Clone()
		{
			AstNegate op = new AstNegate();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj;
			
			if (!GetOneParam(context, out obj))
			{
				return null;
			}

            if ( IsNumberType( obj ) || obj is bool )
			    return -ToDouble( obj );
            else
                return obj;
		}
	}
	
	public class AstExponent : AstBinaryOperator
	{
		public override string NodeString {
			get { return "^"; }
		}
		
		public override int Precedence {
			get { return 9; }
		}
		
		/// <summary>
		/// Declared right-associative so that 2^3^2 can group as 2^(3^2) = 512 instead of (2^3)^2 =
		/// 64.
		/// </summary>
		public override AstAssociativity Associativity {
			get { return AstAssociativity.Right; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstExponent()
		{
		}
		
		public AstExponent(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstExponent op = new AstExponent();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			// This early return, repeated in %, * and /, returns the left value when the right one
			// is missing. When there is no operand at all, obj1 is null and so is the result.
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return obj1;
			}
			
			// A null left value yields the int 0, not a double, whatever the right side is.
			// Modulus, multiply and divide do the same.
			if (obj1 == null)
				return (int)0;
 
            // Applies Math.Pow to the two doubles. A non-numeric left value is returned as it is
            // and the exponent is ignored.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return Math.Pow( ToDouble( obj1 ), ToDouble( obj2 ) );
            else
                return obj1;
		}
	}
	
	public class AstModulus : AstBinaryOperator
	{
		public override string NodeString {
			get { return "%"; }
		}
		
		public override int Precedence {
			get { return 8; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstModulus()
		{
		}
		
		public AstModulus(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstModulus op = new AstModulus();
			DoClone(op);
			return op;
		}

		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return obj1;
			}
			
			if (obj1 == null)
				return (int)0;

            // Double % keeps the sign of the dividend: -7 % 3 is -1, and x % 0 is NaN rather than
            // an exception.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return (ToDouble( obj1) % ToDouble( obj2 ));
            else
                return (obj1);
		}
	}
	
	public class AstMultiply : AstBinaryOperator
	{
		public override string NodeString {
			get { return "*"; }
		}
		
		public override int Precedence {
			get { return 8; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstMultiply()
		{
		}
		
		public AstMultiply(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstMultiply op = new AstMultiply();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return obj1;
			}
			
			if (obj1 == null)
				return (int)0;

            // Numeric or boolean left values multiply as doubles. Any other left value, such as a
            // string, is returned unchanged.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return (ToDouble( obj1 ) * ToDouble( obj2 ));
            else
                return (obj1);
		}
	}
	
	public class AstDivide : AstBinaryOperator
	{
		public override string NodeString {
			get { return "/"; }
		}
		
		public override int Precedence {
			get { return 8; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstDivide()
		{
		}
		
		public AstDivide(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstDivide op = new AstDivide();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return obj1;
			}
			
			if (obj1 == null)
				return (int)0;
 
            // Double division, so 7 / 2 is 3.5, and dividing by zero gives infinity or NaN instead
            // of throwing.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return (ToDouble( obj1 ) / ToDouble( obj2 ));
            else
                return (obj1);
		}
	}
	
	public class AstAdd : AstBinaryOperator
	{
		public override string NodeString {
			get { return "+"; }
		}
		
		public override int Precedence {
			get { return 7; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstAdd()
		{
		}
		
		public AstAdd(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstAdd op = new AstAdd();
			DoClone(op);
			return op;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			if (GetTwoParams(context, out obj1, out obj2) < 2)
			{
				return obj1;
			}
			
			// Unlike the other arithmetic operators, a null left value yields the right value
			// itself, so null + 5 gives 5.
			if (obj1 == null)
				return obj2;
 
            // A numeric or boolean left value gives a double sum. A string on the left is joined
            // with the right value's string form, so "a" + 1 gives "a1". A date plus a non-number,
            // or any other left type, returns the left value unchanged.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return ToDouble( obj1 ) + ToDouble( obj2 );
            else if( obj1 is string )
                return (String)obj1 + obj2;
            else if( obj1 is AseDateTime && IsNumberType( obj2 ) ) {
                // Add a number of seconds to the time
                return new AseDateTime( ((AseDateTime)obj1)._dateTime.AddSeconds( ToDouble( obj2 ) ) );
            }
            else
                return (obj1);
		}
	}
	
	public class AstSubtract : AstBinaryOperator
	{
		public override string NodeString {
			get { return "-"; }
		}
		
		public override int Precedence {
			get { return 7; }
		}
		
		public override int NumOperands {
			get {
				// Special case for subtracting with 2 or 1 params
				return _numOperands;
			}
		}
		
		/// <summary>
		/// Starts at 2 and is lowered to 1 only through DecOperandCount, so a leading minus can be
		/// counted as a single-operand node.
		/// </summary>
		protected int _numOperands = 2;
		
		public AstSubtract()
		{
		}
		
		public AstSubtract(AstNode expNode1, AstNode expNode2)
			: base(expNode1, expNode2)
		{
		}
		
		public override AstNode Clone()
		{
			AstSubtract op = new AstSubtract();
			DoClone(op);
			return op;
		}
		
		/// <summary>
		/// Lowers the count at most to 1; further calls leave it at 1.
		/// </summary>
		public override void DecOperandCount()
		{
			// Special case for subtracting with 2 or 1 params
			if (_numOperands > 1) 
				_numOperands--;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			object obj1;
			object obj2;
			
			// numParams follows the child count. 0 gives the int 0, 1 means unary minus, and 2
			// means a real subtraction.
			int numParams = GetTwoParams(context, out obj1, out obj2);
			
			if (numParams == 0)
			{
				return (int)0;
			}
			else if (numParams == 1)
			{
				// Negation
                if ( IsNumberType( obj1 ) || obj1 is bool )
				    return -ToDouble( obj1 );
                else
                    return (obj1);
			}
			
			// A null left value with two operands is also treated as negation of the right side. A
			// date on the right is negated as its tick count converted by NsecToDouble.
			if (obj1 == null)
			{
				// Negation
				if (obj2 is AseDateTime)
				{
					// Special case: negation of time calculation
					return (-EngineFuncs.NsecToDouble( ((AseDateTime)obj2)._dateTime.Ticks ));
				}
				
				return -ToDouble( obj2 );
			}
			
            // Numeric minus yields a double. Date minus date passes the tick difference to
            // NsecToDouble. Date minus number calls AddSeconds with the negated value, so
            // subtracting 90 moves the time 90 seconds earlier. A date with any other right side,
            // and any other left type, returns the left value.
            if ( IsNumberType( obj1 ) || obj1 is bool )
			    return ToDouble( obj1 ) - ToDouble( obj2 );
            else if( obj1 is AseDateTime ) {
                // Time calculation
                
                if( obj2 is AseDateTime ) {
                    // Subtracting time from time: calculate delta (in seconds)
                    return EngineFuncs.NsecToDouble( ((AseDateTime)obj1)._dateTime.Ticks - ((AseDateTime)obj2)._dateTime.Ticks );
                } else if( IsNumberType( obj2 ) ) {
                    // Subtract a number of seconds from the time
                    return new AseDateTime( ((AseDateTime)obj1)._dateTime.AddSeconds( -ToDouble( obj2 ) ) );
                }
            }

            return (obj1);
		}
	}
	
	/// <summary>
	/// Base for compound assignments. The first child must be a variable node and the second the
	/// value. Precedence 2 places these below every other operator in this file.
	/// </summary>
	public abstract class AstSelfAssign : AstBinaryOperator
	{
		public override int Precedence {
			get { return 2; }
		}
		
		public override int NumOperands {
			get { return 2; }
		}
		
		public AstSelfAssign()
		{
		}
		
		public AstSelfAssign(AstNode expNode, AstNode valNode)
			: base(expNode, valNode)
		{
		}
		
		/// <summary>
		/// Hook for subclasses. It receives a resolved, non-null variable and the popped value, and
		/// its return value becomes the result of the expression.
		/// </summary>
		protected virtual object DoIncrement(AseVariable var, object value)
		{
			return null;
		}
		
		/// <summary>
		/// Unlike other binary operators, this never pushes the left child as a value. It pushes
		/// the right child and then lets the variable push its own index children. The index values
		/// are therefore pushed after the value, so EvaluateAsRef pops them before GetIncParams
		/// pops the value. A first child that is not a variable causes nothing to be pushed.
		/// </summary>
		public override bool PreExecute(IAstExecContext context, bool loop)
		{
			bool pushed = false;
			
			// special case!  AstVariables need to be pre-executed
			if (NumChildren > 0 && Children[0].Type == AstType.Variable)
			{
				if (NumChildren > 1)
				{
					context.PushParam(this, Children[1]);
				}
				
				// Treat the variable as a normal variable
				Children[0].PreExecute(context, loop);
			}
			return pushed;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			AseVariable var;
			object value;
			
			int numParams = GetIncParams(context, out var, out value);
			if (numParams < 2)
			{
				if (numParams == 1 && var != null)
					return var.Value;
				return null;
			}
			
			// A variable that cannot be resolved yields null and is not changed.
			if (var == null)
				return null;
			
			return DoIncrement(var, value);
		}
		
		protected int GetIncParams(IAstExecContext context, out AseVariable var, out object obj)
		{
			// The var should be the only one left on the execution list if the user had
			// one value, but may have a variable and an operand.
			AstNode nameNode = null;
			AstNode opNode = null;
			
			// Requires two children with the first one a variable. Otherwise nothing is popped,
			// matching PreExecute, and 0 is returned.
			if (NumChildren >= 2)
			{
				nameNode = Children.First;
				if (nameNode != null)
					opNode = nameNode.Next;
			}
			
			if (nameNode == null || opNode == null || nameNode.Type != AstType.Variable)
			{
				var = null;
				obj = null;
				return 0;
			}
			
			// EvaluateAsRef pops the variable's indices and, because it evaluates as an
			// assignment, creates the variable if it is missing. It must run before the PopParam
			// below so that the indices come off before the value.
			AseVarRef varRef = (nameNode as AstVariable).EvaluateAsRef(context) as AseVarRef;
			if (varRef == null || varRef.Var == null)
			{
				var = null;
			}
			else
			{
				var = varRef.Var;
			}
			
			// The value is popped even when the variable did not resolve, so this pop stays
			// balanced with PreExecute's push.
			obj = context.PopParam(this);
			return 2;
		}
	}
	
	// the += operator.
	public class AstAddAssign : AstSelfAssign
	{
		public override string NodeString {
			get { return "+="; }
		}
		
		public AstAddAssign()
		{
		}
		
		public AstAddAssign(AstNode expNode, AstNode valNode)
			: base(expNode, valNode)
		{
		}
		
		public override AstNode Clone()
		{
			AstAddAssign op = new AstAddAssign();
			DoClone(op);
			return op;
		}
		
		protected override object DoIncrement(AseVariable var, object value)
		{
			// A null target takes the number as its new value.
			if (var.Value == null)
			{
				var.Value = ToDouble( value );
				return var.Value;
			}
			
            // A numeric target adds as doubles. A target for which IsNumberType is false, such as
            // a string, gets the value's text appended, so "ab" += 1 gives "ab1".
            if ( IsNumberType( var.Value ) )
				var.Value = ToDouble( var.Value ) + ToDouble( value );
            else
                var.Value = String.Concat( var.Value, value );
			
			return var.Value;
		}
	}
}
