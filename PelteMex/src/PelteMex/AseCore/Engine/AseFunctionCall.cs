/*
 * Turns an AST function node into a name and an argument array by popping one value from the
 * context per child node. The Call and CallMacro forms take the function name from their first
 * argument instead of the node name and leave it out of Params, and CallMacro also sets MacroOnly.
 */
using PelteMex.AseCore.Ast;
using PelteMex.Core;
using System;

namespace PelteMex.AseCore.Engine
	{
	public class AseFunctionCall
		{
		public string Name;
		public object[] Params;
		public bool MacroOnly;

		public AseFunctionCall(AseContext context, AstFunction funcNode)
			{
			if (funcNode == null)
				return;

			var node = funcNode.Children.First;
			int len = funcNode.Children.Count;
			Params = new object[0];

			if (string.Compare(funcNode.Name, "Call", StringComparison.OrdinalIgnoreCase) == 0)
				{
				node = SetCallParams(context, funcNode, node);
				// If the name child is missing or pops as null, the call keeps a null Name and an
				// empty Params.
				if (node == null)
                    {
                    return;
                    }

                len--;
				}
			else if (string.Compare(funcNode.Name, "CallMacro", StringComparison.OrdinalIgnoreCase) == 0)
				{
				node = SetCallParams(context, funcNode, node);
				if (node == null)
                    {
                    return;
                    }

                MacroOnly = true;
				len--;
				}
			else
				{
				Name = funcNode.Name;
				}

			Params = new object[len];
			int i = 0;
			while (node != null)
				{
				Params[i] = context.PopParam(funcNode);
				i++;
				node = node.Next;
				}
			}


		private AstNode SetCallParams(AseContext context, AstNode funcNode,
			AstNode nameNode)
			{
			if (nameNode == null)
				return null;

			object callName = context.PopParam(funcNode);
			if (callName == null)
				return null;

			Name = callName.ToString();
			
			return nameNode.Next;
			}
		}
	}
