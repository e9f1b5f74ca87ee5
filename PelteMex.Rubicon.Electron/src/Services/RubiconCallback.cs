/*
 * Wraps a callback so that, when one is current at creation, every later invocation runs through
 * the captured execution context; otherwise the callback is used unchanged.
 */
using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
	public class RubiconCallback : IRubiconCallback
	{
		public Func<object, Task<object>> Callback { get; }

		public RubiconCallback(Func<object, Task<object>> callback)
		{
			var context = ExecutionContext.Current;

			if (context != null)
			{
				Callback = async o =>
				{
					return await context.RunAsync(() => callback(o));
				};
			}
			else
			{
				Callback = callback;
			}
		}
	}
}
