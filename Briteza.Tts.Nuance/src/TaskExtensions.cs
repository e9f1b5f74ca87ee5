using System;
using System.Threading.Tasks;

namespace Briteza.Tts.Nuance
{
    using Briteza.Tts;

    /// <summary>
    /// Adds the <see cref="FireAndForget"/> extension method to the <see cref="Task"/> type.
    /// </summary>
    internal static class TaskExtensions
    {
        /// <summary>
        /// Allows a <see cref="Task"/> to execute 
        /// asynchronously without waiting on it.
        /// </summary>
        /// <param name="task">The <see cref="Task"/> to be executed.</param>
        /// <param name="logger">Receives a message when the task throws.</param>
        public static async void FireAndForget(
              this Task task, Action<string> logger)
        {
            // The method is async void, so nothing can await it; this catch is what keeps a
            // faulted task from reaching the synchronization context or crashing the process.
            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's context, so the
                // log call never needs that context to be free.
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger?.Invoke($"Exception thrown during FireAndForget.\n\t {ex}");
            }
        }
    }
}
