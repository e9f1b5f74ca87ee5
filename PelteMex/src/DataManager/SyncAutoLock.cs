using System;
using System.Threading;

namespace DataManager
{
    /// <summary>
    /// Holds the manager's monitor for the life of a using block. A null manager (a record held
    /// in memory) takes no lock.
    /// </summary>
    public sealed class SyncAutoLock : IDisposable
    {
        private object _lockObject;

        public SyncAutoLock(DataManager manager)
        {
            if (manager != null)
            {
                Monitor.Enter(manager);
                _lockObject = manager;
            }
        }

        public void Dispose()
        {
            if (_lockObject != null)
            {
                Monitor.Exit(_lockObject);
                _lockObject = null;
            }
        }
    }
}
