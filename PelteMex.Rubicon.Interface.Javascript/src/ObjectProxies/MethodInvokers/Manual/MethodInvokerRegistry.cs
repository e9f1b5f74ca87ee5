/*
 * Finds a hand-written IMethodInvoker for a given type and method name. At type initialization,
 * every class in this assembly marked with the registration attribute is indexed by its target
 * type and method name. Find creates a new invoker on each hit and wraps it so arguments are first
 * converted to the target method's parameter types.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers.Manual;

[AttributeUsage(AttributeTargets.Class)]
internal class ManualMethodInvokerRegisterAttribute : Attribute
{
	public Type Type { get; }
	public string MethodName { get; }

	public ManualMethodInvokerRegisterAttribute(Type type, string methodName)
	{
		Type = type;
		MethodName = methodName;
	}
}

public static class MethodInvokerRegistry
{
	/// <summary>
	/// ToDictionary throws on duplicate keys, so two classes registered for the same type and
	/// method name make this static initializer fail.
	/// </summary>
	static readonly Dictionary<Tuple<Type, string>, Type> MethodInvokers = Assembly.GetExecutingAssembly().GetTypes()
		.Select(
			type => new
			{
				type,
				reg = type.GetCustomAttribute<ManualMethodInvokerRegisterAttribute>()
			}
		).Where(x => x.reg != null).ToDictionary(x => Tuple.Create(x.reg!.Type, x.reg.MethodName), x => x.type);

	sealed class MethodInvokerConverter : IMethodInvoker
	{
		private readonly IMethodInvoker _invoker;
		private readonly IParameterConverter _parameterConverter;
		private readonly Type[] _parameterTypes;

		public MethodInvokerConverter(IMethodInvoker invoker, IParameterConverter parameterConverter, Type[] parameterTypes)
		{
			_invoker = invoker;
			_parameterConverter = parameterConverter;
			_parameterTypes = parameterTypes;
		}

		public Task<object?> Invoke(IObjectProxy proxy, object[] parameters)
		{
			return _invoker.Invoke(proxy, _parameterConverter.ConvertParameters(parameters, _parameterTypes));
		}
	}

	public static IMethodInvoker? Find(Type type, string methodName, IParameterConverter parameterConverter)
	{
		// Lookup uses the exact type, so a registration for an interface is not found when a
		// concrete implementing type is passed.
		if (MethodInvokers.TryGetValue(Tuple.Create(type, methodName), out Type? invokerType))
		{
			// Among overloads, the one with the most parameters supplies the conversion types.
			var methodInfo = type.GetMethods()
				.Where(m => m.Name == methodName)
				.OrderByDescending(d => d.GetParameters().Length)
				.FirstOrDefault();
			return new MethodInvokerConverter((IMethodInvoker) Activator.CreateInstance(invokerType)!, 
				parameterConverter, 
				methodInfo!.GetParameters().Select(p => p.ParameterType).ToArray());
		}
		return null;
	}
}
