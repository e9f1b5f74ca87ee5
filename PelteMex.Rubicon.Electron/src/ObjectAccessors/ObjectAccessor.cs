/*
 * Turns the names JavaScript sends into compiled delegates. Method groups become object-array
 * invokers, properties come from PropertyAccessorBuilder's per-type cache, and events get a
 * handler of the event's own delegate type that passes its arguments through Raise. The three
 * MethodInfo fields are looked up once, when the type is initialized, and are then embedded in the
 * expression trees. The Single call throws during type initialization unless TaskExtensions has
 * exactly one generic ToTaskOfObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using TaskExtensions = PelteMex.Rubicon.Interface.Javascript.Tasks.TaskExtensions;

namespace PelteMex.Rubicon.Electron.ObjectAccessors
{
    /// <summary>
    /// Finds members by the names JavaScript uses (camelCase for methods and properties, the .NET name for events)
    /// and compiles delegates for them. Every method invoker returns a task: a sync result is wrapped, a Task or
    /// Task&lt;T&gt; is rewrapped as Task&lt;object&gt;.
    /// </summary>
    public class ObjectAccessor : IObjectAccessor
    {
        /// <summary>
        /// The open generic definition, closed per result type with MakeGenericMethod when a method
        /// returns Task&lt;T&gt;.
        /// </summary>
        private static readonly MethodInfo ToTaskOfObjectMethod = typeof(TaskExtensions).GetMethods().Single(m => m.Name == nameof(TaskExtensions.ToTaskOfObject) && m.IsGenericMethodDefinition);
        /// <summary>
        /// The overload taking a plain Task, used for methods whose return type is exactly Task.
        /// </summary>
        private static readonly MethodInfo ToTaskMethod = typeof(TaskExtensions).GetMethod(nameof(TaskExtensions.ToTaskOfObject), new[] { typeof(Task) });
        /// <summary>
        /// Raise is private and static, so both NonPublic and Static flags are needed to find it.
        /// </summary>
        private static readonly MethodInfo RaiseMethod = typeof(ObjectAccessor).GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Static);

        public List<MethodInvokerInfo> GetMethodInvokers(Type type, string methodName)
        {
            // Generic method definitions are dropped because they cannot be called without type
            // arguments. Each remaining overload gets its own invoker, so the caller chooses among
            // them.
            return TypeHelpers.GetMethodGroup(type, PropertyNameConverter.ToPascalCase(methodName), BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsGenericMethodDefinition)
                .Select(m => new MethodInvokerInfo(BuildMethodInvoker(m), m))
                .ToList();
        }

        public PropertyAccessorInfo GetPropertyAccessor(Type type, string propertyName)
        {
            // The lookup uses the PascalCase name. A miss throws, and the message names the
            // property as JavaScript spelled it.
            if (!GetPropertyAccessors(type).TryGetValue(PropertyNameConverter.ToPascalCase(propertyName), out var accessor))
                throw new InvalidOperationException($"No property {propertyName} found on {type.Name}");
            return accessor;
        }

        public Dictionary<string, PropertyAccessorInfo> GetPropertyAccessors(Type type)
        {
            // The dictionary returned is the instance held in the cache for the type, so every
            // caller shares it.
            return PropertyAccessorBuilder.GetPropertyAccessors(type);
        }

        /// <summary>
        /// Builds a delegate of the event's own type whose arguments go to the handler with the event key; arguments
        /// of proxyable types are handed on as proxies.
        /// </summary>
        public EventHandlerInfo BuildEventHandler(IObjectProxyServices proxyServices, Type type, string eventName, string eventKey, Func<string, object[], Task<object>> handler)
        {
            // A null from the lookup becomes an InvalidOperationException rather than a failure
            // further on.
            var eventInfo = TypeHelpers.GetEvent(type, eventName) ?? throw new InvalidOperationException($"No event {eventName} found on {type.Name}");
            // The delegate type's Invoke method gives the exact signature that the compiled lambda
            // must match.
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            // The proxy services, key and handler are baked in as constants, so each compiled
            // delegate serves one subscription. Every argument is boxed into an object array.
            Expression body = Expression.Call(RaiseMethod, Expression.Constant(proxyServices), Expression.Constant(eventKey), Expression.Constant(handler),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            // For a void delegate such as EventHandler, the task is discarded. For any other
            // return type, the Task<object> is converted explicitly to that type.
            body = invoke.ReturnType == typeof(void) ? Expression.Block(typeof(void), body) : Expression.Convert(body, invoke.ReturnType);

            // Building the lambda with EventHandlerType yields a delegate of that exact type,
            // which the EventInfo can attach.
            return new EventHandlerInfo(eventInfo, Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile());
        }

        private static Task<object> Raise(IObjectProxyServices proxyServices, string eventKey, Func<string, object[], Task<object>> handler, object[] args)
        {
            // Null arguments pass through unchanged. A non-null argument becomes a proxy only when
            // ShouldTrackProxyType accepts its runtime type.
            var jsArgs = args.Select(a => a != null && ObjectProxy.ShouldTrackProxyType(a.GetType()) ? ObjectProxy.CreateProxyForObject(proxyServices, a) : a).ToArray();
            return handler(eventKey, jsArgs);
        }

        private static Func<object, object[], Task<object>> BuildMethodInvoker(MethodInfo method)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            // The args array may be shorter than the parameter list. For M(int a, string b = "x")
            // called with one argument, a = (int)args[0] and b = "x". Called with none, a = 0,
            // since Activator.CreateInstance gives default(int).
            var args = Expression.Parameter(typeof(object[]), "args");
            // Arguments past those passed take the parameters' default values.
            var call = Expression.Call(Expression.Convert(instance, method.DeclaringType), method,
                method.GetParameters().Select((p, i) => Expression.Convert(
                    Expression.Condition(Expression.LessThan(Expression.Constant(i), Expression.ArrayLength(args)),
                        Expression.ArrayIndex(args, Expression.Constant(i)),
                        Expression.Constant(p.HasDefaultValue && p.DefaultValue != null ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null, typeof(object))),
                    p.ParameterType)));

            Expression body;
            // The exact equality test against Task does not catch Task<int>, which falls to the
            // generic branch as ToTaskOfObject<int>. A void method returns the cached completed
            // task, and an int result is boxed and wrapped by Task.FromResult.
            if (method.ReturnType == typeof(void))
                body = Expression.Block(call, Expression.Constant(TaskCache<object>.CompletedTask));
            else if (method.ReturnType == typeof(Task))
                body = Expression.Call(ToTaskMethod, call);
            else if (method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                body = Expression.Call(ToTaskOfObjectMethod.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]), call);
            else
                body = Expression.Call(typeof(Task), nameof(Task.FromResult), new[] { typeof(object) }, Expression.Convert(call, typeof(object)));

            // The delegate takes the target as object and casts it to the method's declaring type,
            // so each compiled invoker serves only instances of that type.
            return Expression.Lambda<Func<object, object[], Task<object>>>(body, instance, args).Compile();
        }
    }
}
