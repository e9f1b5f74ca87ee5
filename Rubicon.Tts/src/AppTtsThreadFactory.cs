/*
 * Runs a caller's work method on a new background thread and returns a token source that lets the
 * caller ask that work to stop.
 */
using System;
using System.Threading;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class AppTtsThreadFactory : ITtsThreadFactory
    {
        #region ITtsThreadFactory Implementation

        /// <summary>
        /// The returned source belongs to the caller; cancelling it only signals the token, so
        /// threadProc must check the token itself to stop. The thread is started before returning,
        /// so threadProc may already be running.
        /// </summary>
        public CancellationTokenSource FactoryThread(Action<CancellationToken> threadProc)
        {
            // Background threads do not keep the process alive at exit.
            Thread newThread = new Thread(this.ThreadProc);
            newThread.IsBackground = true;

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            // Thread.Start accepts a single object, so the method and its token travel together in
            // one tuple.
            Tuple<Action<CancellationToken>, CancellationToken> threadTag = 
                new Tuple<Action<CancellationToken>, CancellationToken>(threadProc, tokenSource.Token);

            newThread.Start(threadTag);

            return tokenSource;
        }

        private void ThreadProc(object tag)
        {
            Tuple<Action<CancellationToken>, CancellationToken> threadInfo = (Tuple<Action<CancellationToken>, CancellationToken>)tag;

            var proc = threadInfo.Item1;
            var token = threadInfo.Item2;

            // A null method leaves the thread with nothing to do, and it exits at once.
            if (proc != null)
            {
                proc(token);
            }
        }

        #endregion
    }
}
