/*
 * Variable reference node: a name plus up to two index children, resolved through the context to a
 * plain value, a list element or a table cell. PreExecute pushes the second index and then the
 * first. DoEvaluate pops the first and then the second, skipping a first index written as the '@'
 * variable. A read returns the element's value. In assignment context the node returns an
 * AseVarRef, creating the variable when it is missing and converting it to list or table shape as
 * its indices require.
 */
using System;
using System.Collections.Generic;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
	public class AstVariable : AstNode
	{
		/// <summary>
		/// Incremented by IncOperandCount, reported by NumOperands and copied by DoClone.
		/// </summary>
		protected int _numOperands;
		protected AstVariableScope _explicitScope;
		protected string _name;
		
		public override AstType Type {
			get { return AstType.Variable; }
		}
		
		public override string NodeString {
			get { return _name; }
		}
		
		public override int Precedence {
			get { return 20; }
		}
		
		public override AstAssociativity Associativity {
			get { return AstAssociativity.Left; }
		}
		
		public override System.Drawing.Color Color {
			get { return VariableColor; }
		}
		
		public override int NumOperands {
			get { return _numOperands; }
		}
		
		public string Name {
			get { return _name; }
		}
		
		public virtual AstNode NameNode {
			get { return null; }
		}
		
		public virtual AstNode FirstIndexNode {
			get {
				if (NumChildren <= 0)
					return null;
				return Children[0];
			}
		}
		
		public virtual AstNode SecondIndexNode {
			get {
				if (NumChildren <= 1)
					return null;
				return Children[1];
			}
		}
		
		public virtual AstVariableType VarType {
			get { return AstVariableType.Regular;  }
		}
		
		public AstVariableScope ExplicitScope {
			get { return _explicitScope; }
			set { _explicitScope = value; }
		}
		
		public override void IncOperandCount()
		{
			_numOperands++;
		}
		
		/// <summary>
		/// A null token leaves _name null, and DoEvaluate then returns null through CalcName.
		/// </summary>
		public AstVariable(string tokenVal)
		{
			if (tokenVal != null)
				_name = tokenVal;
		}
		
		public AstVariable(string tokenVal, AstNode idxNode)
			: this(tokenVal)
		{
			if (idxNode != null)
				Children.Add(idxNode);
		}
		
		public AstVariable(string tokenVal, AstNode idxNode1, AstNode idxNode2)
			: this(tokenVal)
		{
			if (idxNode1 != null)
				Children.Add(idxNode1);
			if (idxNode2 != null)
				Children.Add(idxNode2);
		}
		
		public override AstNode Clone()
		{
			AstVariable var = new AstVariable(_name);
			DoClone(var);
			return var;
		}
		
		protected override void DoClone(AstNode destNode)
		{
			AstVariable var = destNode as AstVariable;
			if (var == null)
			{
				return;
			}
			
			var._numOperands = _numOperands;
			var._explicitScope = _explicitScope;
			var._name = _name;
			
			base.DoClone(destNode);
		}
		
		// For reference variables: calculate the name (because an overridden class may have an index node)
		public virtual string CalcName(IAstExecContext context)
		{
			return _name;
		}
		
		public override bool PreExecute(IAstExecContext context, bool loop)
		{
			bool pushed = false;
			
			AstNode node = SecondIndexNode;
			if (node != null)
			{
				context.PushParam(this, node);
				pushed = true;
			}
			
			node = FirstIndexNode;
			if (node != null)
			{
				// An '@' first index is not pushed, because DoEvaluate substitutes a fixed key for
				// it instead of popping a value.
				if (node.Type != AstType.Variable || !String.Equals(((AstVariable)node)._name, "@", StringComparison.OrdinalIgnoreCase))
				{
					context.PushParam(this, node);
					pushed = true;
				}
			}
			
			return pushed;
		}
		
		public override object Evaluate(IAstExecContext context)
		{
			bool isAssignment = false;
			// Only the first child of an assignment node is treated as the target; any later
			// sibling is read normally.
			if (Parent != null && Parent.Type == AstType.Assignment && Prev == null)
			{
				isAssignment = true;
			}
			
			return DoEvaluate(context, isAssignment, false);
		}
		
		public object EvaluateAsRef(IAstExecContext context)
		{
			return DoEvaluate(context, true, false);
		}
		
		public object EvaluateAsRef(IAstExecContext context, bool alwaysCreateLocal)
		{
			return DoEvaluate(context, true, alwaysCreateLocal);
		}
		
		protected object DoEvaluate(IAstExecContext context, bool isAssignment, bool alwaysCreateLocal)
		{
			object key1 = null;
			object key2 = null;
			
			string varName = CalcName(context);
			// A null or empty name resolves to nothing, returning before any index is popped.
			if (varName == null || varName.Length < 1)
				return null;
			
			// Check how many indices we have and pop them if present
			AseVarType querySubType = AseVarType.Variable;
			AstNode node = FirstIndexNode;
			if (node != null)
			{
				if (node.Type == AstType.Variable && String.Equals(((AstVariable)node)._name, "@", StringComparison.OrdinalIgnoreCase))
				{
					// Special column number
					key1 = int.MinValue + 1;
				}
				else
				{
					key1 = context.PopParam(this);
				}
				
				// A null index value defaults to 1, so a[null] reads as a[1].
				if (key1 == null)
				{
					key1 = 1;
				}
				
				// One index selects a list and two select a table. With no index, querySubType
				// stays a plain variable.
				node = SecondIndexNode;
				if (node == null)
				{
					querySubType = AseVarType.List;
				}
				else
				{
					querySubType = AseVarType.Table;
					
					// two indicies --> get the second one, too
					key2 = context.PopParam(this);
					
					if (key2 == null)
					{
						key2 = 1;
					}
				}
			}
			
			AseVarRef varRef = null;
			AseVariable var = null;
			
			// Looking for scope explicitly?
			if (_explicitScope == AstVariableScope.Local)
				varRef = context.GetLocal(varName);
			else if (_explicitScope == AstVariableScope.Global)
				varRef = context.GetGlobal(varName);
			else
				varRef = context.GetVariable(varName);
			
			// If we didn't find the variable
			if (varRef == null)
			{
				// Missing variables are only created for assignments. With no explicit scope, the
				// new variable goes to the local store, the same as an explicit Local.
				if (isAssignment)
				{
					IAseVariableStore store = null;
					var = AseVariable.Factory(querySubType);
					
					if (_explicitScope == AstVariableScope.Local)
						store = context.SetLocal(varName, var);
					else if (_explicitScope == AstVariableScope.Global)
						store = context.SetGlobal(varName, var);
					else
						store = context.SetLocal(varName, var);
					
					if (store != null && var != null)
					{
						varRef = new AseVarRef(store, varName, var);
					}
				}
				
				if (varRef == null)
				{
					return null;
				}
			}
			
			var = varRef.Var;
			
			// Is this an assignment?
			if (isAssignment)
			{
				AseVariable converted = null;
				
				if (var != null)
				{
					// ConvertTo may return a different object when the stored variable has another
					// shape. The new object replaces the old one in its store before any indexing,
					// and a failed SetValue returns null.
					converted = var.ConvertTo(querySubType);
				}
				
				if (converted != var)
				{
					if (!varRef.SetValue(converted))
					{
						return null;
					}
				}
				
				if (converted != null)
				{
					// Narrows the reference to the addressed element so the assignment writes into
					// it. key1 and key2 are still null when the node has no indices.
					converted = converted.GetElementRef(key1, key2);
					
					if (converted == null)
					{
						return null;
					}
				}

				varRef.Var = converted;
				
				return varRef;
			}
			
			if (var == null)
				return null;
			
			// Reads go through GetElement with the same keys that assignments pass to
			// GetElementRef.
			return var.GetElement(key1, key2);
		}
	}
}
