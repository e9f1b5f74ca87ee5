using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Timers;

namespace CommonRefactor.Base.Threading
{
    /// <summary>
    /// Runs delegates on the SynchronizationContext that was current when this was constructed, as
    /// long as the timer is enabled.
    /// </summary>
    public class SynchronizationContextInvoke : ISynchronizeInvoke
    {
        #region Members

        private readonly System.Timers.Timer _timer;

        private readonly SynchronizationContext _context;

        #endregion
        #region Constructors

        public SynchronizationContextInvoke(System.Timers.Timer timer)
        {
            _timer = timer;
            // Null if there is no context on the constructing thread, and then BeginInvoke would
            // throw.
            _context = SynchronizationContext.Current;
        }

        #endregion

        #region ISynchronizeInvoke Members

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            // When the timer is disabled the delegate is skipped and a completed task with a null
            // result is returned.
            if (!_timer.Enabled)
                return Task.FromResult<object>(null);

            // create an asynchronous result object
            var tcs = new TaskCompletionSource<object>();

            // send or post the delegate
            _context.Post(_ => 
            {
                try
                {
                    var result = method.DynamicInvoke(args);
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);

            // return the asynchronous result
            return tcs.Task;
        }

        // return the result of a delegate call
        public object EndInvoke(IAsyncResult result)
        {
            // Blocks until the result is ready, and wraps any delegate exception in an
            // AggregateException.
            return ((Task<object>)result).Result;
        }

        // call a delegate with an argument list
        public object Invoke(Delegate method, object[] args)
        {
            // on the context's own thread, run the delegate directly
            if (!InvokeRequired && _timer.Enabled)
                return method.DynamicInvoke(args);

            // execute the delegate and wait for the result
            return EndInvoke(BeginInvoke(method, args));
        }

        public bool InvokeRequired => _context != SynchronizationContext.Current;

        #endregion
    }
}
