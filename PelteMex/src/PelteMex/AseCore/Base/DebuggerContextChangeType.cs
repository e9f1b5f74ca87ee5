/*
 * Changes to a script context that a debugger is told of.
 */
namespace PelteMex.AseCore.Base
{
	public enum DebuggerContextChangeType
	{
		ContextAdded,
		ContextRemoved,
		ContextPaused,
		ContextUnpaused
	}
}
