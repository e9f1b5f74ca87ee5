/*
 * Runs an asynchronous operation while holding a SemaphoreSlim and releases it afterwards. The
 * overloads without a token, and the non-generic one, all funnel into the generic overload with a
 * token; the non-generic one wraps the operation so that it returns a dummy 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.Nuance
{
	internal static class SemaphoreSlimExtensionMethods
	{
		public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op)
		{
			return DoLockedOperation(llock, op, CancellationToken.None);
		}

		public static Task DoLockedOperation(this SemaphoreSlim llock, Func<CancellationToken, Task> op, CancellationToken cancellationToken)
		{
            return DoLockedOperation(
                llock,
                async ct =>
                {
                    await op(ct);
                    return 0;
                },
                cancellationToken);
        }

		public static Task<T> DoLockedOperation<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op)
		{
			return DoLockedOperation<T>(llock, op, CancellationToken.None);
		}

		public static async Task<T> DoLockedOperation<T>(this SemaphoreSlim llock, Func<CancellationToken, Task<T>> op, CancellationToken cancellationToken)
		{
			T locked = default(T);
			// Release only after WaitAsync succeeded: a cancelled wait never took a slot, so
			// releasing then would raise the count or throw SemaphoreFullException.
			bool acquired = false;
            try
            {
                await llock.WaitAsync(cancellationToken);
                acquired = true;
                locked = await op(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
				if (acquired)
				{
					llock.Release();
				}
			}
			// If the wait or op is cancelled, this is default(T), for example 0 for int, which the
			// caller cannot tell apart from a real result.
			return locked;
		}
	}
}
