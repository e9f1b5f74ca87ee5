using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

/// <summary>
/// Method invoker that invokes a method synchronously, and returns a proxied instance.
/// </summary>
/// <remarks>
/// This separate class is necessary because if we were to sync constraint this class, it would still require object to be our return value,
/// so we'd have a TReturnType of <see cref="object"/>, and would create <see cref="ObjectProxy{TObject}"/> of <see cref="object"/>, when we wanted the full proxy.
///
/// There may be a way to do a full generic method invoker, and store the appropriate generic type, but that would be a MUCH larger change.
/// </remarks>
internal class SyncObjectMethodInvoker : ProxyableMethodInvokerBase<object, object>
{
	public SyncObjectMethodInvoker(IObjectProxyServices services, Func<object, object[], object> invoker, Type[] parameterTypes) : base(services, invoker, parameterTypes)
	{
	}

	public override Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
	{
		object? result = InvokeMethod(proxy.Instance, parameters);
		// Only types flagged for tracking are proxied; values such as primitives or strings are
		// passed through untouched.
		if (result != null && ObjectProxy.ShouldTrackProxyType(result.GetType()))
		{
			// If our result type is one that should be tracked, wrap it in a proxy,
			// Otherwise, use it as-is in js.
			result = FindOrCreateProxy(proxy, result);
		}
		return Task.FromResult(result);
	}

	/// <summary>
	/// The declared return type is object, so the proxy is built from the instance's runtime type
	/// to expose its full member set.
	/// </summary>
	protected override IObjectProxy CreateProxy(object instance)
	{
		// Get's a full proxy for the instance, because it's type may be different from our return type!
		return ObjectProxy.CreateProxyForObject(_services, instance);
	}
}
