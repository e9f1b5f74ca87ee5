/*
 * Wraps delegates of seven shapes, synchronous or Task-returning, with no argument or one argument
 * and with or without a result, into one IRubiconCallback type; there is no overload for a
 * parameterless Action.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IRubiconCallbackFactory
    {
        IRubiconCallback Create<T>(Action<T> action);

        IRubiconCallback Create(Func<Task> action);

        IRubiconCallback Create<TReturn>(Func<TReturn> action);

        IRubiconCallback Create<TReturn>(Func<Task<TReturn>> action);

        IRubiconCallback Create<T>(Func<T, Task> action);

        IRubiconCallback Create<T, TReturn>(Func<T, TReturn> action);

        IRubiconCallback Create<T, TReturn>(Func<T, Task<TReturn>> action);
    }
}
