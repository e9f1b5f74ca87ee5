/*
 * Calls a supplied action over and over on a dedicated thread, which starts in the constructor. A
 * flag, set by Stop or Dispose, is checked before each call. Only Dispose(true) also joins the
 * thread.
 */
using System;
using System.Threading;

namespace Tobii.InteractionLib.Wpf
{
    public class ThreadRunner : IDisposable
    {
        Thread _processThread;
        bool _disposed;
        bool _aborted;

        public ThreadRunner(Action updateAction)
        {
            _processThread = new Thread(_ =>
            {
                // The flag is checked only between calls, so a call that is already running always
                // finishes.
                while(!_aborted)
                    updateAction();
            });

            _processThread.Start();
        }
            
        public void Stop()
        {
            _aborted = true;
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            _aborted = true;
            
            if (disposing)
            {
                // Blocks until the current action returns; an action that never returns keeps
                // Dispose waiting.
                _processThread.Join();
            }
        }

        ~ThreadRunner()
        {
            Dispose(false);
        }
    }
}
