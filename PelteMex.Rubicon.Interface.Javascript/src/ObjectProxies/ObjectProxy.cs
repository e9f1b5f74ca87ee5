/*
 * Exposes a .NET object to JavaScript through a generic wrapper. The static ObjectProxy class
 * resolves ObjectProxy<T> types by assembly and type name and builds proxies for existing objects.
 * ObjectProxy<T> registers itself with the proxy tracker under a new GUID key when constructed,
 * then dispatches method calls, property reads and writes, and event subscriptions by name, with
 * every call returning Task<object>. Static caches for each T hold constructor invokers, method
 * invokers and property accessors, and invokers are chosen by return type so that values of
 * proxyable types come back as proxies. Scoped proxies map instances, by reference, to proxies
 * already made for them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Rubicon.Interface.Javascript.ExecutionContexts;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers.Manual;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies
{
    public static class ObjectProxy
    {
        public const string ProxyInstanceKey = "ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C";

        /// <summary>
        /// Determines whether the specified type is marked as proxyable for tracking
        /// </summary>
        /// <param name="t">Type to check</param>
        /// <returns>True if the type is marked as proxyable for tracking, false otherwise</returns>
        public static bool ShouldTrackProxyType(Type t)
        {
            // Only track the just-in-time objects, not the singleton services in the lifetime scope
            // Only track types if they would traverse the lifetime scope (remote), as otherwise we just create a new proxy in the instance
            return t?.GetCustomAttribute<RubiconObjectProxyableAttribute>() != null;
        }
        /// <summary>
        /// Keyed by the string "typeName,assemblyName"; the value is the closed ObjectProxy&lt;&gt;
        /// type, not the loaded type itself.
        /// </summary>
        static readonly ConcurrentDictionary<string, Type> ObjectProxyTypeCache = new();
        public static Type GetProxyType(string assemblyName, string typeName)
        {
            // For example, assembly "MyLib" and type "MyLib.Widget" give the key
            // "MyLib.Widget,MyLib", which Type.GetType resolves as an assembly-qualified name,
            // yielding ObjectProxy<MyLib.Widget>.
            string assemblyQualifiedName = $"{typeName},{assemblyName}";
            if (!ObjectProxyTypeCache.TryGetValue(assemblyQualifiedName, out var type))
            {
                // This Type.GetType overload returns null rather than throwing; the failure is not
                // cached, so a later call tries the load again.
                var accessibleType = (Type.GetType(assemblyQualifiedName) ?? throw new InvalidOperationException($"Could not load type {typeName} from {assemblyName}"));
                // MakeGenericType throws ArgumentException for a value type, since ObjectProxy<T>
                // requires T to be a class.
                type = typeof(ObjectProxy<>).MakeGenericType(accessibleType);
                ObjectProxyTypeCache.TryAdd(assemblyQualifiedName, type); // No problem if this is changed by another thread
            }

            return type;
        }

        public static IObjectProxy CreateProxyForObject(IObjectProxyServices proxyServices, object instance)
        {
            ArgumentNullException.ThrowIfNull(instance);
            var instanceType = instance.GetType();
            // The runtime type is used, so a derived instance gets an ObjectProxy of the derived
            // type; the three arguments match the (services, instance, executionContext)
            // constructor with a null context. Every call builds a new proxy, which that
            // constructor registers with the tracker.
            var proxy = Activator.CreateInstance(typeof(ObjectProxy<>).MakeGenericType(instanceType), proxyServices, instance, null) as IObjectProxy;
            return proxy ?? throw new InvalidOperationException($"Failed to create proxy for {instanceType.Name}.");
        }
    }

    /// <summary>
    /// Represents an instance methods of an object exposed to JavaScript
    /// </summary>
    /// <typeparam name="T">The type of the underlying object</typeparam>
    public class ObjectProxy<T> : IObjectProxy
        where T : class
    {
        static readonly Type Type = typeof(T);
        readonly T _instance;
        /// <summary>
        /// Created lazily by TrackScopedProxy and null until then, so readers check for null.
        /// </summary>
        ConcurrentDictionary<object, IObjectProxy> _scopedProxies;
        /// <summary>
        /// These caches are static, so every ObjectProxy of the same T shares them.
        /// </summary>
        static readonly ConcurrentDictionary<int, ConstructorInvoker<T>> ConstructorCache = new();
        /// <summary>
        /// Keyed by the method name exactly as the caller passes it plus the argument count, so the
        /// same name with a different count is resolved separately.
        /// </summary>
        static readonly ConcurrentDictionary<(string MethodName, int ParameterCount), IMethodInvoker> MethodCache = new();
        static readonly ConcurrentDictionary<string, ProxyPropertyInfo> PropertyCache = new();

        static IEnumerable<string> GetProperties(Type t) =>
            TypeHelpers
            .GetProperties(t, BindingFlags.Public | BindingFlags.Instance)
            .Select(p => PropertyNameConverter.ToCamelCase(p.Name));

        static IEnumerable<string> GetEvents(Type t) =>
            TypeHelpers
            .GetEvents(t, BindingFlags.Public | BindingFlags.Instance)
            .Select(p => p.Name);

        static IEnumerable<(string methodName, ProxyMethodInfo methodInfo)> GetMethods(Type t)
        {
            // Special-name methods such as property and event accessors are dropped and overloads
            // are grouped by name; IsAsync comes from the first overload's return type only, and
            // Task<T> counts because it derives from Task.
            var methodNames = TypeHelpers
                .GetMethods(t, BindingFlags.Instance | BindingFlags.Public)
                .Where(m => !m.IsSpecialName)
                .GroupBy(m => m.Name)
                .Select(
                    m => (
                        methodName: PropertyNameConverter.ToCamelCase(m.Key),
                        methodInfo: new ProxyMethodInfo { IsAsync = typeof(Task).IsAssignableFrom(m.First().ReturnType) })
                );

            return methodNames;
        }

        string[] IObjectProxy.Properties => Properties;
        string[] IObjectProxy.Events => Events;
        IDictionary<string, ProxyMethodInfo> IObjectProxy.Methods => Methods;
        object IObjectProxy.Instance => _instance;

        /// <summary>
        /// Static initializers run in textual order, so Type, declared above, is already set when
        /// these lists are built once per T.
        /// </summary>
        static readonly string[] Properties = GetProperties(Type).ToArray();
        static readonly string[] Events = GetEvents(Type).ToArray();
        static readonly Dictionary<string, ProxyMethodInfo> Methods = GetMethods(Type).ToDictionary(t => t.methodName, t => t.methodInfo);
        /// <summary>
        /// A new GUID string per proxy, used as the key the tracker stores this proxy under.
        /// </summary>
        public string InstanceKey { get; }
        public IExecutionContext ExecutionContext { get; }

        /// <summary>
        /// Builds T from the caller's arguments first, then chains to the instance constructor, so
        /// both paths register with the tracker.
        /// </summary>
        public ObjectProxy(IObjectProxyServices services, ILifetimeScope lifetimeScope, object[] constructorArgs, IExecutionContext executionContext = null)
            : this(services, InvokeConstructor(services.ParameterConverter, lifetimeScope, constructorArgs), executionContext)
        {
        }

        /// <summary>
        /// Keys take the form "eventName:GUID", so one event can carry several handlers and each
        /// can be removed on its own.
        /// </summary>
        private readonly ConcurrentDictionary<string, EventHandlerInfo> _eventHandlers = new();
        private readonly IObjectProxyServices _proxyServices;
        /// <summary>
        /// Create an JavaScript proxy-able wrapper for the specified instance
        /// </summary>
        /// <param name="instance">The instance to create a proxy from</param>
        public ObjectProxy(IObjectProxyServices services, T instance, IExecutionContext executionContext = null)
        {
            _instance = instance;
            InstanceKey = Guid.NewGuid().ToString();
            _proxyServices = services;
            services.ProxyTracker.Track(InstanceKey, this);
            ExecutionContext = executionContext;
        }

        static T InvokeConstructor(IParameterConverter parameterConverter, ILifetimeScope lifetimeScope, object[] parameters)
        {
            // Cache a constructor invoker, given the number of passed parameters
            if (!ConstructorCache.TryGetValue(parameters.Length, out var cachedInvoker))
            {
                var constructors = Type.GetConstructors();
                // Example: with constructors (a) and (a, b, ILogger) and two arguments there is no
                // exact match, so the fallback picks the longest constructor with more parameters,
                // (a, b, ILogger).
                var constructorInfo = constructors.FirstOrDefault(c => c.GetParameters().Length == parameters.Length);
                if (constructorInfo == null)
                {
                    // Fallback to allow for Autofac supplying values
                    constructorInfo = constructors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault(c => c.GetParameters().Length > parameters.Length);
                }

                if (constructorInfo == null)
                {
                    throw new InvalidOperationException($"No constructor found on {Type.Name} with {parameters.Length} parameters");
                }

                // The choice is cached by argument count alone, so later calls with the same count
                // reuse this constructor whatever the argument types are.
                cachedInvoker = new(parameterConverter, constructorInfo);
                ConstructorCache.TryAdd(parameters.Length, cachedInvoker); // No problem if this is changed by another thread
            }

            // Positions beyond the given arguments take the declared default, or else are resolved
            // from the Autofac lifetime scope, which throws if the type is not registered; in the
            // example above, ILogger is resolved.
            var args = cachedInvoker.ConstructorInfo.GetParameters().Select((p, i) => i < parameters.Length ? parameters[i] : p.HasDefaultValue ? p.DefaultValue : lifetimeScope.Resolve(p.ParameterType)).ToArray();

            return cachedInvoker.Invoke(args);
        }

        public Task<object> InvokeMethod(string methodName, object[] methodParameters)
        {
            var methodInvoker = GetMethodInvoker(methodName, methodParameters);
            return methodInvoker.Invoke(this, methodParameters);
        }

        /// <summary>
        /// Getter is null for a property that cannot be read; Setter comes from the object accessor
        /// as given.
        /// </summary>
        private sealed class ProxyPropertyInfo
        {
            public required PropertyInfo PropertyInfo;
            public required IMethodInvoker Getter;
            public required Action<object, object> Setter;
        }

        public Task<object> InvokeGet(string propertyName)
        {
            var propertyInfo = GetPropertyInfo(propertyName);

            if (!propertyInfo.PropertyInfo.CanRead)
            {
                throw new InvalidOperationException($"Property {propertyName} on {Type.Name} has no getter");
            }
            // Runs through a sync invoker picked by property type, so a value of a proxyable type
            // comes back as a proxy inside the task.
            return propertyInfo.Getter.Invoke(this, null);
        }

        public Task<object> InvokeSet(string propertyName, object value)
        {
            var currentPropertyInfo = GetPropertyInfo(propertyName);

            if (!currentPropertyInfo.PropertyInfo.CanWrite)
            {
                throw new InvalidOperationException($"Property {propertyName} on {Type.Name} has no setter");
            }

            // The value is converted to the property type before the setter runs; the set is
            // synchronous, so an error throws here instead of faulting a returned task.
            currentPropertyInfo.Setter(_instance, _proxyServices.ParameterConverter!.ConvertParameter(value, currentPropertyInfo.PropertyInfo.PropertyType));
            // Shared completed task whose result is null.
            return TaskCache<object>.CompletedTask;
        }

        public string InvokeAddEventHandler(string eventName, Func<string, object[], Task<object>> handler)
        {
            var key = $"{eventName}:{Guid.NewGuid()}";
            // For example, eventName "Changed" yields a key of the form "Changed:" plus a new
            // GUID, which the caller later passes to InvokeRemoveEventHandler.
            var info = _proxyServices.ObjectAccessor!.BuildEventHandler(_proxyServices, Type, eventName, key, handler);
            info.EventInfo.AddEventHandler(_instance, info.EventDelegate);
            _eventHandlers.TryAdd(key, info);
            return key;
        }

        public void InvokeRemoveEventHandler(string eventKey)
        {
            // Unknown or already removed keys are ignored.
            if (_eventHandlers.TryRemove(eventKey, out var info))
            {
                info.EventInfo.RemoveEventHandler(_instance, info.EventDelegate);
            }
        }

        /// <summary>
        /// Unsubscribes from all event handler wrappers added to the wrapper instance.
        /// </summary>
        public void RemoveEventHandlers()
        {
            // ToArray takes a snapshot, so removing entries inside the loop does not disturb the
            // enumeration.
            foreach (var pair in _eventHandlers.ToArray())
            {
                pair.Value.EventInfo.RemoveEventHandler(_instance, pair.Value.EventDelegate);
                _eventHandlers.TryRemove(pair.Key, out _);
            }
        }

        private ProxyPropertyInfo GetPropertyInfo(string propertyName)
        {
            // Cache a getter, given the full type (incl. generics) and property name
            if (!PropertyCache.TryGetValue(propertyName, out var info))
            {
                var propInfo = _proxyServices.ObjectAccessor.GetPropertyAccessor(Type, propertyName);
                // Only the getter delegate is captured by the lambda below, which adapts it to the
                // invoker's (instance, args) shape and ignores args.
                var getter = propInfo.Getter;
                info = new()
                {
                    PropertyInfo = propInfo.PropertyInfo,
                    Getter = propInfo.PropertyInfo.CanRead ? CreateSyncMethodInvoker((instance, _) => getter(instance), propInfo.PropertyInfo.PropertyType, null) : null,
                    Setter = propInfo.Setter,
                };
                // Cached under the name as passed, shared by all instances of T.
                PropertyCache.TryAdd(propertyName, info); // No problem if this is changed by another thread
            }

            return info;
        }

        private IMethodInvoker GetMethodInvoker(string methodName, object[] methodParameters)
        {
            // Cache a method invoker, given the full type (incl. generics), method name, and number of passed parameters
            var key = (methodName, methodParameters.Length);
            if (!MethodCache.TryGetValue(key, out var invoker))
            {
                // Manually registered invokers, looked up by the PascalCase form of the name, take
                // precedence over reflection; a found one is cached under this name and count as
                // well.
                invoker = MethodInvokerRegistry.Find(Type, PropertyNameConverter.ToPascalCase(methodName), _proxyServices.ParameterConverter);
                if (invoker == null)
                {
                    // Otherwise the overload comes from the object accessor, and any such method,
                    // sync or async, is wrapped by an async invoker chosen from its return type.
                    var methodInfo = ResolveMethodInvokerCall(methodName, methodParameters);
                    invoker = CreateAsyncMethodInvoker(methodInfo.Invoker, methodInfo.MethodInfo.ReturnType, methodInfo.MethodInfo.GetParameters().Select(t => t.ParameterType).ToArray());
                }
                MethodCache.TryAdd(key, invoker); // No problem that this gets changed by another thread
            }

            return invoker;
        }

        private MethodInvokerInfo ResolveMethodInvokerCall(string methodName, object[] methodParameters)
        {
            var invokerInfos = _proxyServices.ObjectAccessor.GetMethodInvokers(Type, methodName);
            // An exact parameter-count match wins, taking the first one in the accessor's order.
            var info = invokerInfos?.FirstOrDefault(m => m.MethodInfo.GetParameters().Length == methodParameters.Length);
            // Fallback to allow for Autofac supplying values for a single overload with missing default parameters (e.g. OpenAsync(view, viewContext)
            info ??= invokerInfos?.FirstOrDefault(m => m.MethodInfo.GetParameters().Length >= methodParameters.Length && !(m.MethodInfo.GetParameters().Where(p => !p.HasDefaultValue).Count() > methodParameters.Length));
            if (info == null)
            {
                throw new InvalidOperationException($"No method {methodName} found on {Type.Name} with {methodParameters.Length} parameters");
            }

            return info;
        }

        private IMethodInvoker CreateSyncMethodInvoker(Func<object, object[], object> invoker, Type returnType, Type[] methodParameterTypes)
        {
            // Only property getters call this here, with null parameter types; the checks go from
            // an exact object type, to the proxyable attribute on the declared type, to the plain
            // invoker.
            if (returnType == typeof(object))
            {
                return new SyncObjectMethodInvoker(_proxyServices, invoker, methodParameterTypes);
            }
            if (ObjectProxy.ShouldTrackProxyType(returnType))
            {
                // Internally we are aiming to support generated flatbuffer objects from C++
                // They are only used for output, so parameters is not an issue (as of now)
                var type = typeof(ProxyableSyncMethodInvoker<>).MakeGenericType(returnType);
                return (Activator.CreateInstance(type, _proxyServices, invoker, methodParameterTypes) as IMethodInvoker) ?? throw new InvalidOperationException($"Could not create {nameof(ProxyableSyncMethodInvoker<T>)} instance for return type '{returnType.FullName}'.");
            }
            return new SyncMethodInvoker(_proxyServices, invoker, methodParameterTypes);
        }

        private IMethodInvoker CreateAsyncMethodInvoker(Func<object, object[], Task<object>> invoker, Type returnType, Type[] methodParameterTypes)
        {
            // Task maps to void and Task<X> to X, so the checks below see the awaited type, while
            // a non-Task return type is left as is; for example, Task<Widget>, with Widget marked
            // proxyable, yields ProxyableAsyncMethodInvoker<Widget>.
            if (returnType == typeof(Task)) returnType = typeof(void);
            else if (typeof(Task).IsAssignableFrom(returnType)) returnType = returnType.GetGenericArguments()[0];

            if (returnType == typeof(object))
            {
                // Task<object> gets the invoker that checks the runtime type of each result and
                // proxies marked values.
                return new AsyncObjectMethodInvoker(_proxyServices, invoker, methodParameterTypes);
            }
            if (ObjectProxy.ShouldTrackProxyType(returnType))
            {
                // Internally we are aiming to support generated flatbuffer objects from C++
                // They are only used for output, so parameters is not an issue (as of now)
                var type = typeof(ProxyableAsyncMethodInvoker<>).MakeGenericType(returnType);
                return (Activator.CreateInstance(type, _proxyServices, invoker, methodParameterTypes) as IMethodInvoker) ?? throw new InvalidOperationException($"Could not create {nameof(ProxyableAsyncMethodInvoker<T>)} instance for return type '{returnType.FullName}'.");
            }
            return new AsyncMethodInvoker(_proxyServices, invoker, methodParameterTypes);
        }

        public void TrackScopedProxy(object instance, IObjectProxy scopedProxy)
        {
            // Created on first use, with reference equality so instances match by identity even
            // when their type overrides Equals.
            _scopedProxies ??= new ConcurrentDictionary<object, IObjectProxy>(ReferenceEqualityComparer.Instance);
            // The indexer replaces any proxy already stored for the same instance.
            _scopedProxies[instance] = scopedProxy;
        }

        public bool TryGetScopedProxy(object instance, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out IObjectProxy existingProxy)
        {
            // Returns false while no scoped proxy has been tracked yet.
            if (_scopedProxies?.TryGetValue(instance, out var p) == true)
            {
                existingProxy = p;
                return true;
            }
            existingProxy = null;
            return false;
        }

        /// <summary>
        /// ConcurrentDictionary.Values returns a snapshot; with nothing tracked, an empty array is
        /// returned.
        /// </summary>
        public IEnumerable<IObjectProxy> GetTrackedScopedProxies() => _scopedProxies?.Values ?? (IEnumerable<IObjectProxy>)Array.Empty<IObjectProxy>();
    }
}
