/*
 * Keeps a per-thread current IExecutionContext and routes blocking waits on tasks through it,
 * falling back to a plain Task.Wait when the calling thread has none set.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

public static class ExecutionContext
{
	[System.ThreadStatic]
	static IExecutionContext? _current;

	public static IExecutionContext? Current => _current;

	/// <summary>
	/// Returns the previous context so the caller can restore it afterwards; the swap affects only
	/// the calling thread.
	/// </summary>
	public static IExecutionContext? SetCurrentExecutionContext(IExecutionContext newContext)
	{
		var prevContext = Current;
		_current = newContext;
		return prevContext;
	}

	public static void ExecuteUntilComplete(Task t)
	{
		if (_current != null)
		{
			_current.ExecuteUntilComplete(t);
		}
		else
		{
			t.Wait();
		}
	}

	public static T ExecuteUntilComplete<T>(Task<T> t)
	{
		ExecuteUntilComplete((Task)t);
		return t.Result;
	}
}
