/*
 * Runs a callback on a thread-pool thread, then sets the given wait handle once the callback
 * returns, so a caller can block on the handle until the work is done.
 */
using System.Threading;

namespace Common.NetStandard
{
    public static class ThreadPoolWithWait
    {
        public static void Run(WaitCallback proc, object parms, EventWaitHandle eventWait)
        {
            var job = new Job
            {
                _eventWait = eventWait, 
                _parms = parms,
                _proc = proc
            };

            ThreadPool.QueueUserWorkItem(ExeWithEvent, job);
        }

        static void ExeWithEvent(object thing)
        {
            var job = (Job)thing;
            job._proc(job._parms);
            // This line is reached only when proc returns normally; an exception from proc leaves
            // the handle unset.
            job._eventWait.Set();
        }
        private struct Job
        {
            public WaitCallback _proc;
            public EventWaitHandle _eventWait;
            public object _parms;
        }
    }
}
