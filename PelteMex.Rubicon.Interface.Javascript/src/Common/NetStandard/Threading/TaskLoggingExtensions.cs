using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Common.NetStandard.Threading
{
    /// <summary>
    /// Observes a fire-and-forget task: a fault is logged with the given message instead of going unobserved.
    /// </summary>
    public static class TaskLoggingExtensions
    {
        public static Task ContinueWithLogOnFaulted(this Task task, ILogger logger, string message)
        {
            return task.ContinueWith(t => logger.LogError(t.Exception, message), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
