/*
 * Runs queued delegates one at a time, in the order they were added. Each RunAsync call wraps its
 * delegate in a work item whose TaskCompletionSource supplies the returned task and adds it to a
 * blocking queue; a loop takes items, executes them and routes any exception into that item's
 * task. After Start the loop runs on a dedicated thread that installs a synchronization context
 * posting back into the same queue, so awaits inside work resume there. ExecuteUntilComplete
 * instead drains the queue on the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Common.NetStandard.Threading;
using Token = System.Threading.CancellationToken;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts
{
	public sealed class SingleThreadExecutionContext : IExecutionContext
    {
		private Thread _executionThread;
		private CancellationTokenSource _cancellationTokenSource;
		private readonly BlockingCollection<ExecutionObject> _events;
		private readonly ILogger _logger;

		private bool _disposed;

		private abstract class ExecutionObject {
			public Task<object> Task => _tcs.Task;
			protected readonly TaskCompletionSource<object> _tcs = new();

			public abstract void Execute();

			internal void SetException(Exception ex) { _tcs.SetException(ex); }
		}

		private sealed class SyncExecutionObject : ExecutionObject {
			private readonly Func<object> action;

			public SyncExecutionObject(Func<object> action) { this.action = action; }

			public override void Execute() {
				var result = action.Invoke();
				_tcs.SetResult(result);
			}
		}

		private sealed class AsyncExecutionObject : ExecutionObject {
			private readonly Func<Task<object>> asyncAction;

			public AsyncExecutionObject(Func<Task<object>> asyncAction) { this.asyncAction = asyncAction; }

			public override void Execute() {
				// Runs on the draining thread; the item's task completes later, when the returned
				// task does, with a lone inner exception unwrapped so callers see it directly.
				var task = asyncAction.Invoke() ?? throw new InvalidOperationException("AsyncAction returned null Task");
				task.ContinueWith(t => {
					if (t.IsCompletedSuccessfully)
						_tcs.SetResult(t.Result);
					else if (t.IsFaulted)
						_tcs.SetException(t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception);
					else if (t.IsCanceled)
						_tcs.SetCanceled();
					else
						_tcs.SetException(new Exception($"Unexpected ExecutionObject Task state: {t.Status}"));
					// Necessary for proper operation of task chaining.
					// Ensures that the continuation runs on the same thread (synchronously) 
					// as the antecedent task completion.
				}, TaskContinuationOptions.ExecuteSynchronously);
			}
		}

		public SingleThreadExecutionContext(string name, ILogger logger) {
			_events = new BlockingCollection<ExecutionObject>();
			_logger = logger;
			Name = name;
        }

        public bool IsAsync => true;

        public bool IsJsThread => false;

        public string Name { get; }

		public void Start() {
			if (_executionThread != null)
				throw new InvalidOperationException("ThreadedExecutionContext has already been started");

			_executionThread = new Thread(ThreadRoutine) { Name = $"ExecutionContext:{Name}" };
			_executionThread.Start();
		}

		public Task Stop() 
        {
			RequestStop();
			return Task.CompletedTask;
        }

        private void RequestStop()
        {
			// After CompleteAdding, TryTake still hands out queued items and then returns false,
			// ending the loop; later RunAsync calls throw InvalidOperationException from Add.
			if (!_events.IsAddingCompleted)
				_events.CompleteAdding();
		}

		public Task<object> RunAsync(Func<Task<object>> asyncAction) {
			var action = new AsyncExecutionObject(asyncAction);
			_events.Add(action);
            return action.Task;
		}

		public Task<object> RunAsync(Func<object> action) {
			var o = new SyncExecutionObject(action);
			_events.Add(o);
            return o.Task;
		}

		public Task RunAsync(Action action) {
			var o = new SyncExecutionObject(() => {
				action();
				return null;
			});
			_events.Add(o);
            return o.Task;
        }

		/// <summary>
		/// Drains the queue on the calling thread until the task completes, when the awaiter
		/// callback cancels cts, TryTake throws and RunTaskLoop catches it; Wait then rethrows any
		/// fault as AggregateException.
		/// </summary>
		public void ExecuteUntilComplete(Task task) {
			using var cts = new CancellationTokenSource();
			task.GetAwaiter().OnCompleted(() => cts.Cancel());
			RunTaskLoop(cts.Token);
			if (task.IsCompleted)
				task.Wait();
		}

		private void ThreadRoutine() {
			// Set before the loop so awaits in work items resume through Post on this thread.
			SynchronizationContext.SetSynchronizationContext(new SingleThreadExecutionContextSynchronizationContext(this, _logger));
            ExecutionContext.SetCurrentExecutionContext(this);
			_cancellationTokenSource = new CancellationTokenSource();
			RunTaskLoop(_cancellationTokenSource.Token);
		}

		private void RunTaskLoop(Token ct) {
			try {
				// Blocks until an item arrives, adding is completed with the queue empty (returns
				// false), or ct is cancelled (throws).
				while (_events.TryTake(out var action, Timeout.Infinite, ct)) {
					try {
						action.Execute();
					}
					catch (Exception ex) {
						// A throwing delegate faults only its own task; the loop keeps going.
						action.SetException(ex);
					}
				}
			}
			catch (OperationCanceledException e) when (e.CancellationToken == ct) {
				// Expected when disposing execution cts and blocking on Take()
				// Cancellation should be requested first in Dispose()
				_logger.LogDebug("RunTaskLoop cancellation requested.");
			}
		}

		public void Dispose() {
			if (_disposed) return;

			RequestStop();
			// Gives queued work 5 seconds to drain, then cancels the token to break a blocked
			// TryTake; a work item that is still running is not interrupted.
			if (_executionThread?.Join(TimeSpan.FromSeconds(5)) == false) {
				_logger.LogWarning("ExecutionThread did not stop gracefully within 5 seconds. Cancelling...");
				_cancellationTokenSource?.Cancel();
			}
			// Queue and token source are disposed only once the thread has stopped, so a loop
			// still running is not left using disposed objects; _disposed is set either way.
			if (_executionThread?.IsAlive != true) {
				_cancellationTokenSource?.Dispose();
				_events.Dispose();
			}
			
			_disposed = true;
		}
	}

	internal class SingleThreadExecutionContextSynchronizationContext : SynchronizationContext
	{
		private readonly SingleThreadExecutionContext _executionContext;
		private readonly ILogger _logger;

		public SingleThreadExecutionContextSynchronizationContext(SingleThreadExecutionContext executionContext, ILogger logger) {
			_executionContext = executionContext;
			_logger = logger;
		}

		public override void Post(SendOrPostCallback d, object state) {
			// Queues the callback as a work item; a fault is logged, not rethrown.
			_executionContext.RunAsync(() => { d(state); })
				.ContinueWithLogOnFaulted(_logger, "Unhandled exception in async callback");
		}

		public override void Send(SendOrPostCallback d, object state) {
			// Runs inline when already on this synchronization context, because queuing and then
			// waiting on the only thread that drains the queue would block forever.
			if (Current == this)
				d(state);
			else
				_executionContext.RunAsync(() => { d(state); }).Wait();
		}
    }
}
