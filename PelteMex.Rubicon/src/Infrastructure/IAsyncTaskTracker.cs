/*
 * Each task starts from a factory that receives a CancellationToken, which is the hook
 * CancelPendingTasks has for pending work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    public interface IAsyncTaskTracker
    {
        Task TrackTask(Func<CancellationToken, Task> startTask);

        Task<T> TrackTask<T>(Func<CancellationToken, Task<T>> startTask);

        void CancelPendingTasks();
    }
}
