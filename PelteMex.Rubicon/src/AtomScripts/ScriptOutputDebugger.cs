using System;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// The script engine's debugger: what a script prints, and the errors the engine meets while it
    /// runs one (an action or macro it does not know), go to the app's output, which the front end
    /// keeps as the engine's log. It holds no script back.
    /// </summary>
    public class ScriptOutputDebugger : IAseDebugger
    {
        public void DebugPrint(string str)
        {
            Console.WriteLine("Script: " + str);
        }

        public bool ShouldExecute(AseContext context, AstNode currentNode)
        {
            return true;
        }

        public void NotifyContextChanged(DebuggerContextChangeType notifyType, AseContext context)
        {
        }

        public void BreakScriptExecution()
        {
        }
    }
}
