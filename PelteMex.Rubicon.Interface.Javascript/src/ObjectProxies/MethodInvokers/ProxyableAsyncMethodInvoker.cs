using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

/// <summary>
/// Class to invoke async methods that return classes that need to be wrapped in a proxy for JavaScript.
/// Creates or uses an existing proxy for the returned instance.
/// </summary>
/// <typeparam name="TReturnType">The type of the class our returned value should be wrapped in.</typeparam>
internal class ProxyableAsyncMethodInvoker<TReturnType> : ProxyableMethodInvokerBase<TReturnType, Task<object>> where TReturnType: class
{
	public ProxyableAsyncMethodInvoker(IObjectProxyServices services, Func<object, object[], Task<object>> invoker, Type[] parameterTypes) : base(services, invoker, parameterTypes)
	{
	}

	/// <summary>
	/// The continuation runs synchronously on the completing thread, so the proxy lookup happens
	/// right after the method finishes without another scheduling hop.
	/// </summary>
	public override Task<object> Invoke(IObjectProxy proxy, object[] parameters)
	{
		return InvokeMethod(proxy.Instance, parameters).ContinueWith<object>(t =>
		{
			// The cast to TReturnType here may cause an exception if the passed return type is not a match!
			// This will happen if a method is defined with a return type higher than its implemented type.
			var result = (TReturnType?) t.GetAwaiter().GetResult();

			if (result != null)
			{
				// If our instance is already proxied by something, use the existing proxy rather than creating a new one.
				return FindOrCreateProxy(proxy, result);
			}

			// A null result is passed to JavaScript as null rather than wrapped in a proxy.
			return null!;
		}, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.DenyChildAttach);
	}
}
