/*
 * Base for a single worker that runs queued ops in order. TryOp adds to a BlockingCollection, and
 * ThreadProc, started through the thread factory, takes and performs each op until cancelled.
 * Dispose cancels the token source returned by the factory, then waits for ThreadProc to signal
 * that it has exited.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine
  {
    public partial class NuanceVoice
    {
      private abstract class TtsThread<TOp> : IDisposable
      {
        private readonly BlockingCollection<Tuple<TOp, object>> _ops;
        /// <summary>
        /// Set by ThreadProc on exit; Dispose waits on it so no op is still running after Dispose
        /// returns.
        /// </summary>
        private AutoResetEvent _joinEvent;
        private CancellationTokenSource _cts;
  
        protected abstract void PerformOp(TOp op, object param);

        protected TtsThread(ITtsThreadFactory threadFactory)
        {
          _ops = new BlockingCollection<Tuple<TOp, object>>();
          _joinEvent = new AutoResetEvent(false);
          _cts = threadFactory.FactoryThread(ThreadProc);
        }

        public void Dispose()
        {
          Dispose(true);
        }
  
        protected void TryOp(TOp op, object param)
        {
          // After Dispose, new ops are dropped silently.
          if (_cts == null || _cts.IsCancellationRequested) {
            return;
          }
      
          _ops.Add(new Tuple<TOp, object>(op, param));
        }
  
        protected virtual void Dispose(bool disposing)
        {
          if (_cts != null)
          {
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
          }

          if (_joinEvent != null)
          {
            _joinEvent.WaitOne();
            _joinEvent.Dispose();
            _joinEvent = null;
          }
        }
  
        private void ThreadProc(CancellationToken cancellationToken)
        {
          try
          {
            while (true)
            {
              // Waits without timeout; cancellation throws OperationCanceledException, which ends
              // the loop.
              if (_ops.TryTake(out Tuple<TOp, object> item, -1, cancellationToken))
              {
                TOp op = item.Item1;
                object param = item.Item2;
          
                PerformOp(op, param);
                // Cancellation is only noticed between ops, so an op that has started always
                // finishes.
                cancellationToken.ThrowIfCancellationRequested();
              }
            }
          }
          catch (OperationCanceledException)
          {
            // eat the cancellation exception
            return;
          }
          finally
          {
            // Signals in every exit path, so Dispose does not wait forever when ThreadProc ends.
            _joinEvent.Set();
          }
        }
      }
    }
  }
}
