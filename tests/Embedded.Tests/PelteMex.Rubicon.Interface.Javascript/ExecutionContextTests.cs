/*
 * Checks the execution contexts that run engine work. A named context runs every queued job on one
 * thread of its own, and a name that is not registered resolves to the default context. Waiting on
 * a job from inside its own context keeps that context's queue moving. JsCallbackContext runs a JS
 * callback inline unless an earlier callback has still not finished and the caller is not on the
 * JS thread; in that case the new callback runs on another thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using ExecutionContext = PelteMex.Rubicon.Interface.Javascript.ExecutionContexts.ExecutionContext;
using Xunit;

namespace Embedded.Tests.InterfaceJavascript
{
	public class ExecutionContextTests
	{
		[Fact]
		public async Task NamedContextsRunWorkOnTheirOwnThreadAndUnknownNamesFallBackToTheDefault()
		{
			// The static registry is set up before any context is created or looked up.
			RubiconExecutionContexts.Initialize(NullLoggerFactory.Instance);
			var contexts = new RubiconExecutionContexts(NullLoggerFactory.Instance);
			// Context names live in a process-wide registry, so each run uses a unique name.
			var name = "ctx-" + Guid.NewGuid();
			Assert.Equal(true, await contexts.CreateExecutionContext(name));
			// Creating a context under a name already taken returns false.
			Assert.Equal(false, await contexts.CreateExecutionContext(name));

			var context = RubiconExecutionContexts.GetExecutionContext(name);
			// an awaited continuation comes back to the context's one thread
			var threads = (Tuple<int, int>)await context.RunAsync(async () =>
			{
				var before = Environment.CurrentManagedThreadId;
				await Task.Delay(10);
				return Tuple.Create(before, Environment.CurrentManagedThreadId);
			});
			Assert.Equal(threads.Item1, threads.Item2);
			// The await inside the job resumes on the same thread it started on, and that thread
			// is not the test's thread.
			Assert.NotEqual(Environment.CurrentManagedThreadId, threads.Item1);

			// a failing job faults its own task only
			await Assert.ThrowsAsync<InvalidOperationException>(() => context.RunAsync(() => throw new InvalidOperationException()));
			// After a job faults, the context still runs the next job.
			Assert.Equal(1, await context.RunAsync(() => 1));

			Assert.Same(RubiconExecutionContexts.DefaultExecutionContext, RubiconExecutionContexts.GetExecutionContext("no such context"));
			Action endDefault = () => contexts.EndExecutionContext(RubiconExecutionContexts.DefaultContextName);
			// The default context cannot be ended; the call throws at once.
			Assert.Throws<InvalidOperationException>(endDefault);
			Assert.Equal(true, await contexts.EndExecutionContext(name));
			// Once a named context is ended, its name resolves to the default context.
			Assert.Same(RubiconExecutionContexts.DefaultExecutionContext, RubiconExecutionContexts.GetExecutionContext(name));
		}

		[Fact]
		public async Task WaitingOnItsOwnThreadKeepsTheContextsQueueRunning()
		{
			RubiconExecutionContexts.Initialize(NullLoggerFactory.Instance);
			var contexts = new RubiconExecutionContexts(NullLoggerFactory.Instance);
			var name = "wait-" + Guid.NewGuid();
			await contexts.CreateExecutionContext(name);
			var context = RubiconExecutionContexts.GetExecutionContext(name);
			// the inner job is queued behind the one that waits for it
			var result = await context.RunAsync(() => ExecutionContext.ExecuteUntilComplete(context.RunAsync(() => (object)"ran while waiting")));
			Assert.Equal("ran while waiting", result);
			await contexts.EndExecutionContext(name);
		}

		[Fact]
		public async Task AJsCallbackRunsInlineUnlessAnotherIsStillRunningOffTheJsThread()
		{
			RubiconExecutionContexts.Initialize(NullLoggerFactory.Instance);
			var caller = Environment.CurrentManagedThreadId;
			// A NullExecutionContext built without arguments stands for a non-JS thread. The
			// previous context is restored in finally.
			var previous = ExecutionContext.SetCurrentExecutionContext(new NullExecutionContext());
			var first = new TaskCompletionSource<object>();
			int firstThread = 0, secondThread = 0;
			Task<object> running, queued;
			try
			{
				// a callback that throws instead of returning its task has still ended its turn
				Action throwing = () => JsCallbackContext.RunCallback(() => throw new InvalidOperationException());
				Assert.Throws<InvalidOperationException>(throwing);

				// This callback runs inline on the caller's thread and leaves its task unfinished,
				// so it counts as still running.
				running = JsCallbackContext.RunCallback(() => { firstThread = Environment.CurrentManagedThreadId; return first.Task; });
				// This one is queued while the first is pending, so it runs on another thread and
				// finishes independently.
				queued = JsCallbackContext.RunCallback(() => { secondThread = Environment.CurrentManagedThreadId; return Task.FromResult<object>(2); });

				// on the JS thread every callback runs inline
				ExecutionContext.SetCurrentExecutionContext(new NullExecutionContext("js", true));
				var inlineThread = 0;
				await JsCallbackContext.RunCallback(() => { inlineThread = Environment.CurrentManagedThreadId; return Task.FromResult<object>(3); });
				Assert.Equal(caller, inlineThread);
			}
			finally
			{
				ExecutionContext.SetCurrentExecutionContext(previous);
			}

			Assert.Equal(2, await queued);
			Assert.Equal(caller, firstThread);
			Assert.NotEqual(caller, secondThread);
			// The first callback's task finishes only once its source is set.
			first.SetResult(1);
			Assert.Equal(1, await running);
		}
	}
}
