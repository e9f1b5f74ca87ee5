/*
 * Wraps a SingleThreadExecutionContext as a SynchronizationContext so callbacks run through its
 * RunAsync. Post queues the callback without waiting, and faults are caught by an empty
 * continuation. Send blocks until the callback finishes, unless this context is already current.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts
{
    internal class SingleTheadExecutionContextSynchronizationContext : SynchronizationContext
    {
        private readonly SingleThreadExecutionContext _executionContext;

        public SingleTheadExecutionContextSynchronizationContext(SingleThreadExecutionContext executionContext)
        {
            _executionContext = executionContext;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _executionContext.RunAsync(() => d(state)).ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // If this context is already current, the callback runs inline instead of being queued
            // and waited on.
            if (Current == this)
            {
                d(state);
            }
            else
            {
                _executionContext.RunAsync(() => d(state)).Wait();
            }
        }
    }
}
