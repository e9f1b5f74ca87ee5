/*
 * Execution context that runs every action inline on the calling thread and blocks on tasks with
 * Task.Wait.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;

/// <summary>
///  Represents an execution context that always runs immediately.
/// </summary>
public sealed class NullExecutionContext : IExecutionContext, IDisposable
{
	public bool IsAsync => false;
	public bool IsJsThread { get; }
	public string? Name { get; }

	public NullExecutionContext(string? name = null, bool isJsThread = false)
	{
		Name = name;
		IsJsThread = isJsThread;
	}

	public Task<object?> RunAsync(Func<Task<object?>> asyncAction)
	{
		// The delegate's own task is handed back as is, so it may still be running when this
		// returns.
		return asyncAction();
	}

	public Task<object?> RunAsync(Func<object?> action)
	{
		return Task.FromResult(action());
	}

	public Task RunAsync(Action action)
	{
		action();
		return Task.CompletedTask;
	}

	public void ExecuteUntilComplete(Task task)
	{
		task.Wait();
	}

	/// <summary>
	/// Holds no resources, so disposing does nothing.
	/// </summary>
	public void Dispose()
	{
	}
}
