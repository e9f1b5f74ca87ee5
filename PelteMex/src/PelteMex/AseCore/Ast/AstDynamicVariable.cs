/*
 * Represents a variable whose name is computed at run time from its first child, with up to two
 * index children after it. PreExecute lets the base class push the index children and then pushes
 * the name child last. CalcName is called by the base DoEvaluate before any index is popped, so it
 * takes that name value off first and converts it to a string.
 */
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
	public class AstDynamicVariable : AstVariable
	{
		public override string NodeString {
			get { return "DYNAMIC VARIABLE"; }
		}
		
		public override AstNode NameNode {
			get {
				if (NumChildren <= 0)
					return null;
				return Children[0];
			}
		}
		
		public override AstNode FirstIndexNode {
			get {
				if (NumChildren <= 1)
					return null;
				return Children[1];
			}
		}
		
		public override AstNode SecondIndexNode {
			get {
				if (NumChildren <= 2)
					return null;
				return Children[2];
			}
		}
		
		public override AstVariableType VarType {
			get { return AstVariableType.Dynamic; }
		}
		
		public AstDynamicVariable() : base((string)null)
		{
			_numOperands = 1;
		}
		
		public override AstNode Clone()
		{
			AstDynamicVariable dynVar = new AstDynamicVariable();
			DoClone(dynVar);
			return dynVar;
		}
		
		public override bool PreExecute(IAstExecContext context, bool loop)
		{
			base.PreExecute(context, loop);
			context.PushParam(this, Children[0]);
			return true;
		}

		public override string CalcName(IAstExecContext context)
		{
			// Get the variable name (always the first child)
			if (NumChildren < 1)
				return null;
			
			object obj = context.PopParam(this);
			if (obj != null)
			{
				return obj.ToString();
			}
			return null;
		}
	}
}
