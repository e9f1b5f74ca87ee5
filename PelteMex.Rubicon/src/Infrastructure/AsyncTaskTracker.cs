/*
 * Keeps a cancellation source for each started task, keyed by task id, so that outstanding work
 * can be cancelled in bulk. Each task starts with a fresh token and is registered; when it
 * finishes, a continuation removes its entry and disposes the source. CancelPendingTasks swaps in
 * an empty dictionary and cancels everything in the old one.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    public class AsyncTaskTracker : IDisposable, IAsyncTaskTracker
    {
        private ConcurrentDictionary<int, TaskState> _tasks = new ConcurrentDictionary<int, TaskState>();

        private class TaskState
        {
            public CancellationTokenSource CancellationToken { get; set; }
        }

        public Task TrackTask(Func<CancellationToken, Task> startTask)
        {
            var taskCancellationToken = new CancellationTokenSource();

            // The task is created before it is registered, so it may already have finished; the
            // continuation still runs in that case.
            var task = startTask(taskCancellationToken.Token);

            TrackTask(task, taskCancellationToken);

            return task;
        }

        public Task<T> TrackTask<T>(Func<CancellationToken, Task<T>> startTask)
        {
            var taskCancellationToken = new CancellationTokenSource();

            var task = startTask(taskCancellationToken.Token);

            TrackTask(task, taskCancellationToken);

            return task;
        }

        private void TrackTask(Task task, CancellationTokenSource cts)
        {
            // If the id is already present, the task is neither stored nor given a cleanup
            // continuation.
            if (_tasks.TryAdd(task.Id, new TaskState
                {
                    CancellationToken = cts,
                }))
            {
                task.ContinueWith(t =>
                {
                    // The source is disposed only when this entry was still present, so this path
                    // disposes a source at most once.
                    if (_tasks.TryRemove(t.Id, out var delTask))
                    {
                        delTask.CancellationToken.Dispose();
                    }
                });
            }
        }

        public void CancelPendingTasks()
        {
            // The swap is atomic, so tasks registered afterwards go into the new dictionary and
            // are not cancelled by this call.
            var tasks = Interlocked.Exchange(ref _tasks, new ConcurrentDictionary<int, TaskState>());

            foreach (var task in tasks.Values)
            {
                task.CancellationToken.Cancel();
            }
        }

        public void Dispose()
        {
            // Dispose cancels every source but leaves the entries and sources in place; removal
            // happens in each task's continuation.
            foreach (var task in _tasks.Values)
            {
                task.CancellationToken.Cancel();
            }
        }
    }
}
