/*
 * Runs actions on the UI thread and reports completion as a Task, using a TaskScheduler captured
 * from the UI thread's synchronization context the first time one is needed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.InteractionLib.Wpf
{
    internal class UiThreadTaskRunner
    {
        private readonly Action<Action> _invokeOnUiThread;
        private readonly Lazy<TaskScheduler> _uiThreadTaskScheduler;

        public UiThreadTaskRunner(Action<Action> invokeOnUiThread)
        {
            // PublicationOnly lets concurrent first callers each run the factory, and one result
            // is kept.
            _uiThreadTaskScheduler = new Lazy<TaskScheduler>(GetUiThreadTaskScheduler, LazyThreadSafetyMode.PublicationOnly);
            _invokeOnUiThread = invokeOnUiThread;
        }

        public Task Run(Action action, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<object>();
            try
            {
                var taskInUiThread = new Task(() =>
                {
                    try
                    {
                        action();
                        // The action's exception goes into tcs, so the returned task faults while
                        // the inner task completes normally.
                        tcs.SetResult(null);
                    }
                    catch (Exception actionEx)
                    {
                        tcs.SetException(actionEx);
                    }
                }, cancellationToken);

                taskInUiThread.Start(_uiThreadTaskScheduler.Value);
                // A token cancelled before the body runs would leave tcs incomplete; this
                // continuation marks it cancelled.
                taskInUiThread.ContinueWith(t => tcs.TrySetCanceled(), CancellationToken.None,
                    TaskContinuationOptions.OnlyOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                return tcs.Task;
            }
            catch (Exception ex)
            {
                // Failing to get the scheduler or start the task yields a faulted task rather than
                // a thrown exception.
                tcs.SetException(ex);
                return tcs.Task;
            }
        }

        private TaskScheduler GetUiThreadTaskScheduler()
        {
            TaskScheduler uiThreadScheduler = null;
            // The value is read right after this call, so the callback must run the delegate
            // synchronously; otherwise null is returned and Start throws inside Run's try.
            _invokeOnUiThread(() =>
            {
                uiThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            });

            return uiThreadScheduler;
        }
    }
}
