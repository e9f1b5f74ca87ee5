using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

/// <summary>
/// Method invoker that invokes a method synchronously, and returns non-proxied instances.
/// </summary>
public class SyncMethodInvoker : MethodInvokerBase<object>
{
	/// <summary>
	/// Used when the return value can go to JavaScript as is, with no proxy wrapping.
	/// </summary>
	public SyncMethodInvoker(IObjectProxyServices proxyServices, Func<object, object[], object> invoker, Type[] parameterTypes) : base(proxyServices, invoker, parameterTypes)
	{
	}

	public override Task<object> Invoke(IObjectProxy proxy, object[] parameters)
	{
		// The synchronous result is wrapped in an already completed task to fit the common invoker
		// signature.
		return Task.FromResult(InvokeMethod(proxy.Instance, parameters));
	}
}
