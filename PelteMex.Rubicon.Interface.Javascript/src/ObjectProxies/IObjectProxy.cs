/*
 * Contract for a wrapper around one object instance, known by a key, through which callers invoke
 * methods, get and set properties and attach or detach event handlers, each through a task. It
 * exposes member names, method metadata, its execution context, and a cache of proxies for objects
 * reached from it.
 */
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies
{
    public interface IObjectProxy
    {
        Task<object> InvokeMethod(string methodName, object[] methodParameters);
        Task<object> InvokeGet(string propertyName);
        Task<object> InvokeSet(string propertyName, object value);
        string InvokeAddEventHandler(string eventName, Func<string, object[], Task<object>> handler);
        void InvokeRemoveEventHandler(string eventKey);
        void RemoveEventHandlers();

        object Instance { get; }
        string InstanceKey { get; }
        void TrackScopedProxy(object instance, IObjectProxy scopedProxy);
        /// <summary>
        /// Returns true only with a non-null proxy, as NotNullWhen(true) declares.
        /// </summary>
        bool TryGetScopedProxy(object instance, [NotNullWhen(true)] out IObjectProxy? existingProxy);
        IEnumerable<IObjectProxy> GetTrackedScopedProxies();

        string[] Properties { get; }
        string[] Events { get; }
        IDictionary<string, ProxyMethodInfo> Methods { get; }
        IExecutionContext ExecutionContext { get; }
    }
}
