/*
 * Decides where a callback runs, using a static count of callbacks whose tasks have not yet
 * finished. A call that arrives on a JS thread runs inline and is never counted. Any other call
 * increments the count. If it is the only callback in flight, it runs on the calling thread. If
 * others are in flight, it is queued on one shared single-thread execution context, which is
 * created lazily. A continuation on the returned task decrements the count again, so every path
 * that increments must either decrement on a throw or attach that continuation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using ExecutionContext = PelteMex.Rubicon.Interface.Javascript.ExecutionContexts.ExecutionContext;

namespace PelteMex.Rubicon.Electron.ExecutionContexts
{
    public class JsCallbackContext
    {
        /// <summary>
        /// The count is shared by every caller on any thread, so it is changed only through
        /// Interlocked.
        /// </summary>
        private static int _callbackCount = 0;

        /// <summary>
        /// Lazy's default mode is thread-safe, so at most one context is built and started. It is
        /// built only when a callback has to be queued, and never if every call runs inline.
        /// </summary>
        private static readonly Lazy<SingleThreadExecutionContext> CallbackContext =
            new Lazy<SingleThreadExecutionContext>(() =>
            {
                var context = new SingleThreadExecutionContext("JsCallbackContext", RubiconExecutionContexts.LoggerFactory.CreateLogger<JsCallbackContext>());
                context.Start();
                return context;
            });
        
        public static Task<object> RunCallback(Func<Task<object>> callback)
        {
            // This early return skips the counter entirely, so JS-thread calls never block the
            // inline path for other callers.
            if (ExecutionContext.Current?.IsJsThread == true) return callback();
            
            Task<object> rval;
            
            // A result of 1 means no other callback was in flight when this one was counted; for
            // example, a second concurrent caller sees 2 and is queued.
            if (Interlocked.Increment(ref _callbackCount) == 1)
            {
                //If no work is being done don't bothering posting to another thread.  Just do it on the main thread
                try
                {
                    rval = callback();
                }
                catch
                {
                    // a callback that throws before returning its task has still ended its turn
                    Interlocked.Decrement(ref _callbackCount);
                    throw;
                }
            }
            else
            {
                rval = CallbackContext.Value.RunAsync(callback);
            }

            // No continuation options filter on the outcome, so the decrement runs whether the
            // task completes, faults or is canceled.
            rval.ContinueWith(_ => Interlocked.Decrement(ref _callbackCount), TaskContinuationOptions.ExecuteSynchronously);
            return rval;
        }
    }
}
