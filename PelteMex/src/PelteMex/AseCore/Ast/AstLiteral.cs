/*
 * Literal expression nodes for null, true, false, string and number constants, each returning its
 * fixed value from Evaluate and ignoring the context. Each Clone builds a fresh instance and
 * passes it to DoClone. AstNumber overrides DoClone to copy its parsed double, because its
 * protected constructor leaves the value at zero.
 */
using System;
using System.Globalization;

namespace PelteMex.AseCore.Ast
{
	public abstract class AstLiteral : AstNode
	{
		public override AstType Type {
			get { return AstType.Literal; }
		}
		
		public override int Precedence {
			get { return 0; }
		}
		
		public override System.Drawing.Color Color {
			get { return LiteralStringColor; }
		}
		
		public virtual AstLiteralType LiteralType {
			get { return AstLiteralType.Unknown; }
		}
		
		public AstLiteral()
		{
		}
	}
	
	public class AstNull : AstLiteral
	{
		public override string NodeString {
			get { return "NULL"; }
		}
		
		public override System.Drawing.Color Color {
			get { return LiteralConstantColor; }
		}
		
		public override AstLiteralType LiteralType {
			get { return AstLiteralType.Null; }
		}
		
		public AstNull()
		{
		}
		
		public override AstNode Clone()
		{
			AstNull tn = new AstNull();
			DoClone(tn);
			return tn;
		}
		
		public override Object Evaluate(IAstExecContext context)
		{
			return null;
		}
	}
	
	public class AstTrue : AstLiteral
	{
		public override string NodeString {
			get { return "TRUE"; }
		}
		
		public override System.Drawing.Color Color {
			get { return LiteralConstantColor; }
		}
		
		public override AstLiteralType LiteralType {
			get { return AstLiteralType.True; }
		}
		
		public AstTrue()
		{
		}
		
		public override AstNode Clone()
		{
			AstTrue tn = new AstTrue();
			DoClone(tn);
			return tn;
		}
		
		public override Object Evaluate(IAstExecContext context)
		{
			return true;
		}
	}
	
	public class AstFalse : AstLiteral
	{
		public override string NodeString {
			get { return "FALSE"; }
		}
		
		public override System.Drawing.Color Color {
			get { return LiteralConstantColor; }
		}
		
		public override AstLiteralType LiteralType {
			get { return AstLiteralType.False; }
		}
		
		public AstFalse()
		{
		}
		
		public override AstNode Clone()
		{
			AstFalse tn = new AstFalse();
			DoClone(tn);
			return tn;
		}
		
		public override Object Evaluate(IAstExecContext context)
		{
			return false;
		}
	}
	
	public class AstString : AstLiteral
	{
		protected string _value;
		
		public override string NodeString {
			get { return _value; }
		}
		
		public override AstLiteralType LiteralType {
			get { return AstLiteralType.String; }
		}
		
		public AstString(string tokenVal)
		{
			_value = tokenVal;
		}
		
		public override AstNode Clone()
		{
			// The string travels through the constructor, so DoClone only has to copy the base
			// node state.
			AstString tn = new AstString(_value);
			DoClone(tn);
			return tn;
		}
		
		public override Object Evaluate(IAstExecContext context)
		{
			return _value;
		}
	}
	
	public class AstNumber : AstLiteral
	{
		protected double _value;
		
		public override string NodeString {
			// Prints at least one integer digit and at most ten decimal places, dropping trailing
			// zeros: 3.5 prints as "3.5", 0.25 as "0.25" and 2 as "2".
			get { return _value.ToString("#0.##########"); }
		}
		
		public override System.Drawing.Color Color {
			get { return LiteralNumberColor; }
		}
		
		
		public override AstLiteralType LiteralType {
			get { return AstLiteralType.Number; }
		}
		
		protected AstNumber()
		{
		}
		
		public AstNumber(string tokenVal)
		{
			// Parsing uses the invariant culture, so the decimal separator is always a dot.
			// NumberStyles.Number allows a sign, thousands separators and a decimal point, but no
			// exponent. A token that fails to parse leaves _value at 0, because TryParse sets its
			// out value to 0 and its result is not checked.
			Double.TryParse(tokenVal, NumberStyles.Number, CultureInfo.InvariantCulture, out _value);
		}
		
		public override AstNode Clone()
		{
			// Uses the parameterless constructor, so the value is copied by DoClone below rather
			// than parsed again.
			AstNumber tn = new AstNumber();
			DoClone(tn);
			return tn;
		}
		
		protected override void DoClone(AstNode destNode)
		{
			AstNumber nod = destNode as AstNumber;
			// If the destination is not an AstNumber, nothing is copied, not even the base node
			// state.
			if (nod == null)
				return;
			
			nod._value = _value;
			
			base.DoClone(destNode);
		}
		
		public override Object Evaluate(IAstExecContext context)
		{
			return _value;
		}
	}
}
