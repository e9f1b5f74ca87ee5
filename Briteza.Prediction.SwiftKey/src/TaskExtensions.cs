/*
 * Lets a task run without the caller waiting and logs any exception it throws, so failures in
 * background work are not lost.
 */
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    internal static class TaskExtensions
    {
        public static async void FireAndForget(this Task task, IBritezaPredictionLogger logger)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (System.Exception e)
            {
                logger?.LogAndTrackError(e, "Exception thrown during SwiftKey FireAndForget.");
            }
        }
    }
}
