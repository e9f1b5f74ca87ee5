/*
 * Runs a method declared to return Task<object> and, once it completes, looks at the actual
 * result. A non-null value whose runtime type carries the proxyable attribute goes through
 * FindOrCreateProxy, with CreateProxy building a new ObjectProxy for that type. Any other value
 * passes through unchanged.
 */
using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

internal class AsyncObjectMethodInvoker : ProxyableMethodInvokerBase<object, Task<object>>
{
    public AsyncObjectMethodInvoker(IObjectProxyServices services, Func<object, object[], Task<object>> invoker, Type[] parameterTypes) : base(services, invoker, parameterTypes)
    {
    }

    public override Task<object> Invoke(IObjectProxy proxy, object[] parameters)
    {

        return InvokeMethod(proxy.Instance, parameters).ContinueWith(r => 
        {
            // GetResult rethrows a failure of the method's task inside this continuation, which
            // then fails the returned task.
            var result = r.GetAwaiter().GetResult();
            if (result != null && ObjectProxy.ShouldTrackProxyType(result.GetType()))
            {
                return FindOrCreateProxy(proxy, result);
            }
            return result;
        }, TaskContinuationOptions.ExecuteSynchronously);
    }

    protected override IObjectProxy CreateProxy(object instance)
    {
        return ObjectProxy.CreateProxyForObject(_services, instance);
    }
}
