/*
 * Debugger hooks: print text, decide per node whether to execute, hear of context changes, and
 * break execution.
 */
using PelteMex.AseCore.Engine;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Base
{
	public interface IAseDebugger
	{
		void DebugPrint(string str);
		bool ShouldExecute(AseContext context, AstNode currentNode);
		void NotifyContextChanged(DebuggerContextChangeType notifyType, AseContext context);
		void BreakScriptExecution();
	}
}
