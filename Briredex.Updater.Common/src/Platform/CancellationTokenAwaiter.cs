/*
 * Lets code await a CancellationToken directly: the awaited task finishes when the token is
 * cancelled, or at once if it is already cancelled.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Briredex.Updater.Common.Platform
{
    public class CancellationTokenAwaiter
    {
        private CancellationToken _cancellationToken;

        public CancellationTokenAwaiter(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        public TaskAwaiter GetAwaiter()
        {
            var tcs = new TaskCompletionSource<bool>();

            var retTask = tcs.Task;

            if (_cancellationToken.IsCancellationRequested)
            {
                tcs.SetResult(true);
            }
            else
            {
                _cancellationToken.Register(state => ((TaskCompletionSource<bool>)state).SetResult(true), state: tcs);
            }

            // The task completes with a result rather than as cancelled, so awaiting it never
            // throws OperationCanceledException.
            return ((Task)retTask).GetAwaiter();
        }
    }
}
