/*
 * Starts an async action without awaiting it. Because the method is async void and catches every
 * exception, the caller sees neither completion nor any error the action throws.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Infrastructure
{
    internal static class Async
    {
        public static async void DoNoWait(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception)
            {
            }
        }
    }
}
