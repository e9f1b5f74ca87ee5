using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

/// <summary>
/// Class to invoke sync methods that return classes that need to be wrapped in a proxy for JavaScript.
/// Creates or uses an existing proxy for the returned instance.
/// </summary>
/// <typeparam name="TReturnType">The type of the class our returned value should be wrapped in.</typeparam>
internal class ProxyableSyncMethodInvoker<TReturnType> : ProxyableMethodInvokerBase<TReturnType, object> where TReturnType : class
{
	public ProxyableSyncMethodInvoker(IObjectProxyServices services, Func<object, object[], object> invoker, Type[] parameterTypes) : base(services, invoker, parameterTypes)
	{
	}

	public override Task<object> Invoke(IObjectProxy proxy, object[] parameters)
	{
		// The cast throws if the method returns something that is not a TReturnType.
		var result = (TReturnType?) InvokeMethod(proxy.Instance, parameters);


		// Null results stay null; anything else is wrapped, reusing a tracked proxy when one
		// exists.
		return Task.FromResult<object>(result == null
			? null!
			: FindOrCreateProxy(proxy, result));
	}
}
