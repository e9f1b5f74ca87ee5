/*
 * Looks up a macro by name, giving its body node and its parameter info.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Base
{
	public interface IAseMacroStore
	{
		bool GetMacro(string name, out AstNode execNode, out AseParamInfo[] paramArray);
	}
}
