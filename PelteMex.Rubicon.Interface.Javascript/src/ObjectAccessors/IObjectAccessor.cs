/*
 * Contract for member lookup on a type: a list of invokers for a method name, property accessors
 * by name or all at once, and wiring a named event to a task-returning callback.
 */
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectAccessors {
    public interface IObjectAccessor {
        EventHandlerInfo BuildEventHandler(IObjectProxyServices proxyServices, Type type, string eventName, string eventKey, Func<string, object[], Task<object>> handler);
        List<MethodInvokerInfo> GetMethodInvokers(Type type, string methodName);
        PropertyAccessorInfo GetPropertyAccessor(Type type, string propertyName);
        Dictionary<string, PropertyAccessorInfo> GetPropertyAccessors(Type type);
    }
}
