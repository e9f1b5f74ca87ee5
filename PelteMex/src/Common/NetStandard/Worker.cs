/*
 * Runs work on a dedicated thread and reports back through the SynchronizationContext that was
 * current when the worker was constructed. Start launches the thread on the virtual DoWork. Abort
 * raises a flag for DoWork to poll, then waits up to five seconds for the thread.
 * ThreadedTaskWorker runs its tasks in list order and posts each finished task to the captured
 * context. It then calls the base DoWork, which marks the worker finished and posts WorkFinished.
 */
using System.Threading;

namespace Common.NetStandard
{
    public abstract class WorkerTask
    {
        public abstract void DoTask();
    }

    public class ThreadedTaskWorker : Worker
    {
        private System.Collections.Generic.List<WorkerTask> _taskList;
        private int _sleepTime;

        //events
        public delegate void TaskFinishedHandler(WorkerTask task);
        public event TaskFinishedHandler TaskFinished;

        public ThreadedTaskWorker(System.Collections.Generic.List<WorkerTask> taskList, ThreadPriority threadPriority, int sleepTime) 
            : base(threadPriority)
        {
            _taskList = taskList;
            _sleepTime = sleepTime;
        }

        protected override void DoWork()
        {
            for (int i = 0; i < _taskList.Count; i++)
            {
                // Abort is checked before and after each task. Returning here skips base.DoWork,
                // so Finished stays false and WorkFinished is not raised.
                if (Aborted)
                    return;

                _taskList[i].DoTask();

                if (Aborted)
                    return;

                if (TaskFinished != null && SyncContext != null)
                {
                    // This is done on the main thread
                    SyncContext.Post(new SendOrPostCallback((aTask) =>
                    {
                        TaskFinished((WorkerTask)aTask);
                    }), _taskList[i]);

                    // The pause happens only when an event was posted; with no handler or no
                    // context, the tasks run back to back.
                    if (_sleepTime != 0)
                        Thread.Sleep(_sleepTime);
                }
            }

            base.DoWork();
        }
    }

    public class Worker
    {
        //events
        public delegate void WorkDoneHandler();
        public delegate void WorkUpdateHandler(string status, int percentage);

        public event WorkDoneHandler WorkFinished;
        public event WorkUpdateHandler WorkUpdate;

        //data
        private SynchronizationContext _SyncContext;
        private Thread _workerThread;

        private volatile bool _bAbort;
        private volatile bool _finsished;

        protected SynchronizationContext SyncContext
        {
            get => _SyncContext;
        }

        protected Thread WorkerThread => _workerThread;

        public bool Aborted => _bAbort;

        public bool Finished => _finsished;

        public Worker(ThreadPriority priority)
        {
            // This is captured on the constructing thread. When that thread has no context, none
            // of the events are raised.
            _SyncContext = SynchronizationContext.Current;
            _workerThread = new Thread(DoWork); 
            _workerThread.Priority = priority;
        }

        public void Start()
        {
            _finsished = false;
            // A Thread can be started only once, so calling Start a second time on the same worker
            // throws.
            _workerThread.Start();
        }

        public void Abort()
        {
            _bAbort = true;
            _workerThread.Join(5000);
        }

        protected virtual void DoWork()
        {
            // Overrides should call this last, so that Finished is set and WorkFinished is posted
            // only after their own work.
            _finsished = true;
            SendWorkDoneEvent();
        }

        protected void SendWorkDoneEvent()
        {
            if (WorkFinished != null && _SyncContext != null)
            {
                // This is done on the main thread
                _SyncContext.Post(new SendOrPostCallback((empty) =>
                {
                    WorkFinished();
                }), null);
            }
        }

        protected void SendWorkUpdateEvent(string status, int percentage)
        {
            if (WorkUpdate != null && _SyncContext != null)
            {
                // This is done on the main thread
                _SyncContext.Post(new SendOrPostCallback((empty) =>
                {
                    WorkUpdate(status, percentage);
                }), null);
            }
        }
    }
}
