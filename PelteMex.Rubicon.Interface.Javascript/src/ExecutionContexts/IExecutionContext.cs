/*
 * Contract for a named place that runs synchronous or asynchronous delegates and hands back their
 * results as tasks, and can run until a given task completes.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ExecutionContexts {
    public interface IExecutionContext : IDisposable {
        string Name { get; }
        bool IsAsync { get; }
        bool IsJsThread { get; }
        Task<object> RunAsync(Func<Task<object>> asyncAction);
        Task<object> RunAsync(Func<object> action);
        Task RunAsync(Action action);
        void ExecuteUntilComplete(Task task);
    }
}
