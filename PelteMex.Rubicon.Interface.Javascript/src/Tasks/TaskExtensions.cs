/*
 * Converts between typed and object-typed tasks, so invokers can return Task<object> and callers
 * can get a typed task back. Each converter makes a TaskCompletionSource and a synchronous
 * continuation that copies the source task's outcome: the result (or null for a plain Task),
 * cancellation, or fault. A Task<object> argument binds to the non-generic overload, which C#
 * prefers over the generic one, and is returned unwrapped. Other outcomes are passed on only once
 * the source task finishes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.Tasks
{
    /// <summary>
    /// Used to unbox Task objects for the ObjectProxyServices
    /// </summary>
    public static class TaskExtensions
    {
        public static Task<object> ToTaskOfObject<T>(this Task<T> task)
        {
            var tcs = new TaskCompletionSource<object>();
            task.ContinueWith(t =>
            {
                switch (t.Status)
                {
                    case TaskStatus.RanToCompletion:
                        // Assigning to the object-typed source boxes value-type results.
                        tcs.SetResult(t.Result);
                        break;
                    case TaskStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                    case TaskStatus.Faulted:
                        // The whole AggregateException becomes the single stored exception, so
                        // awaiting the new task throws that AggregateException rather than the
                        // inner exception.
                        tcs.SetException(t.Exception);
                        break;
                }

            }, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.DenyChildAttach);
            return tcs.Task;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Task<object> ToTaskOfObject(this Task<object> task)
        {
            return task;
        }

        public static Task<object> ToTaskOfObject(this Task task)
        {
            var tcs = new TaskCompletionSource<object>();

            task.ContinueWith(t =>
            {
                switch (t.Status)
                {
                    case TaskStatus.RanToCompletion:
                        // A plain Task carries no result, so null is used.
                        tcs.SetResult(null);
                        break;
                    case TaskStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                    case TaskStatus.Faulted:
                        tcs.SetException(t.Exception);
                        break;
                }

            }, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.DenyChildAttach);

            return tcs.Task;
        }

        public static Task<T> ToTaskOf<T>(this Task<object> task)
        {
            var tcs = new TaskCompletionSource<T>();

            task.ContinueWith(t =>
            {
                switch (t.Status)
                {
                    case TaskStatus.RanToCompletion:
                        // The cast throws if the result is not a T; that exception is passed on
                        // to the returned task.
                        T value;
                        try
                        {
                            // Example: a boxed int 5 gives 5 for ToTaskOf<int>, but ToTaskOf<long>
                            // faults with InvalidCastException, because unboxing needs the exact
                            // type; a null result faults for a non-nullable value type.
                            value = (T)t.Result;
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                            break;
                        }
                        tcs.SetResult(value);
                        break;
                    case TaskStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                    case TaskStatus.Faulted:
                        tcs.SetException(t.Exception);
                        break;
                }

            }, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.DenyChildAttach);

            return tcs.Task;
        }
    }
}
