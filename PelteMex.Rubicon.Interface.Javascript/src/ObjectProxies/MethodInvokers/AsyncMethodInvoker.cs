using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers
{
    /// <summary>
    /// Passes the raw method result task through without proxy wrapping.
    /// </summary>
    public class AsyncMethodInvoker : MethodInvokerBase<Task<object>>
    {
        /// <summary>
        /// Base constructor for deriving from the class
        /// </summary>
        /// <param name="services">services to use when implementing</param>
        /// <param name="invoker">the invoker delegate to execute</param>
        /// <param name="parameterTypes">The parameter types of the method to call</param>
        public AsyncMethodInvoker(IObjectProxyServices services, Func<object, object[], Task<object>> invoker, Type[] parameterTypes) : base(services, invoker, parameterTypes) { }

        /// <summary>
        /// Invokes/calls the method supplied
        /// </summary>
        /// <param name="proxy"><see cref="IObjectProxy"/> had the method resides</param>
        /// <param name="parameters">parameters passed into the call</param>
        /// <returns>The result of the method call as an object</returns>
        public override Task<object> Invoke(IObjectProxy proxy, object[] parameters)
        {
            // Calls against the proxied instance, not the proxy.
            return InvokeMethod(proxy.Instance, parameters);
        }
    }
}
