using System;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

/// <summary>
/// Base class for method invokers that return classes that need to be proxied for JavaScript.
/// </summary>
/// <remarks>
/// Ensures that we track proxies for returned instances, so that we don't unnecessarily create more proxies.
/// </remarks>
/// <typeparam name="TReturnType">The type of the return value this method is intended to make a proxy for.</typeparam>
/// <typeparam name="TInvokerReturn">The return value of the internal invoker.
/// Most methods return <see cref="System.Threading.Tasks.Task"/> of <see cref="object"/>.
/// Method invokers that return this base type must return that instead.</typeparam>
internal abstract class ProxyableMethodInvokerBase<TReturnType, TInvokerReturn> : MethodInvokerBase<TInvokerReturn>
	where TReturnType : class
{
	/// <summary>
	/// Kept so subclasses can reach the logger and build proxies with the same services.
	/// </summary>
	protected readonly IObjectProxyServices _services;

	protected ProxyableMethodInvokerBase(IObjectProxyServices services, Func<object, object[], TInvokerReturn> invoker, Type[] parameterTypes)
		: base(services, invoker, parameterTypes)
	{
		_services = services;
	}

	/// <summary>
	/// Proxies are tracked per calling proxy, so the same returned instance reached through the
	/// same parent always yields the same proxy object on the JavaScript side.
	/// </summary>
	protected IObjectProxy FindOrCreateProxy(IObjectProxy callingProxy, TReturnType instance)
	{
		if (callingProxy.TryGetScopedProxy(instance, out IObjectProxy? existingProxy))
		{
			_services.Logger.LogDebug("Reusing {ParentType} scoped ObjectProxy<{ReturnType}>", callingProxy.Instance.GetType().Name, instance.GetType().Name);
			return existingProxy;
		}

		// The new proxy is recorded against the instance before returning, so a repeat call finds
		// it instead of creating a duplicate.
		IObjectProxy newProxy = CreateProxy(instance);

		//Track our new instance.
		callingProxy.TrackScopedProxy(instance, newProxy);

		return newProxy;
	}

	/// <summary>
	/// Builds a proxy typed by the declared return type, with no execution context attached.
	/// Overridden where the runtime type must decide the proxy type.
	/// </summary>
	protected virtual IObjectProxy CreateProxy(TReturnType instance)
	{
		return new ObjectProxy<TReturnType>(_services, instance, (IExecutionContext?)null);
	}
}
