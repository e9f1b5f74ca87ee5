/*
 * Runs a work handler over and over on a BackgroundWorker, each run started by a timer that begins
 * ticking as soon as the object is built. A tick starts the handler only when the previous run has
 * finished, so runs never overlap. Stop and Start pause and resume the timer, and Dispose detaches
 * the handlers and releases both objects.
 */
using System;
using System.ComponentModel;
using System.Timers;

namespace Briredex.Updater.HelperCore.Process
{
    public class BackgroundProcess : IDisposable
    {
        private DoWorkEventHandler _action;
        private BackgroundWorker _worker;
        private Timer _timer;

        public BackgroundProcess(DoWorkEventHandler action, int intervalInMs, bool runOnceBeforeWaiting)
        {
            if (action == null || intervalInMs <= 0)
            {
                throw new ArgumentException("Invalid background process params");
            }

            _action = action;

            // This first run is synchronous on the constructing thread and passes a null sender
            // and null DoWorkEventArgs, so the handler must cope with a null argument.
            if (runOnceBeforeWaiting)
            {
                // Run the action at least once before starting the timer
                action.Invoke(null, null);
            }
       
            // Set up the BackgroundWorker thread
            _worker = new BackgroundWorker();
            _worker.DoWork += action;

            // Set up our timer
            _timer = new Timer(intervalInMs);
            _timer.Elapsed += TimerElapsed;
            _timer.Start();
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_worker != null && !_worker.IsBusy)
            {
                // Run our method
                try
                {
                    // IsBusy can change between the check and this call, and RunWorkerAsync then
                    // throws InvalidOperationException. The empty catch absorbs that, so the tick
                    // is skipped and the timer keeps running.
                    _worker.RunWorkerAsync();
                }
                catch (Exception)
                {

                }
            }
        }

        public void Start()
        {
            _timer?.Start();
        }

        public void Stop()
        {
            _timer?.Stop();
        }

        public void Dispose()
        {
            _timer.Elapsed -= TimerElapsed;
            _timer.Dispose();
            _timer = null;
            _worker.DoWork -= _action;
            _worker.Dispose();
            _worker = null;
        }
    }
}
