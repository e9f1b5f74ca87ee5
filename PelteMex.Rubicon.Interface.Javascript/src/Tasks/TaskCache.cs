/*
 * One shared, already completed task per T, with result default(T).
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.Tasks
{
    public static class TaskCache<T>
    {
        public static readonly Task<T> CompletedTask = Task.FromResult(default(T));
    }
}
