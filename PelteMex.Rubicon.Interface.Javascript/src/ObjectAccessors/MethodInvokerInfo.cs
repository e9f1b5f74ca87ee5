/*
 * Immutable pair of a reflected method and an optional delegate that calls it on a target with an
 * argument array and yields a task of the result.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;

public class MethodInvokerInfo 
{
	public Func<object, object[], Task<object?>>? Invoker { get; }
	public MethodInfo MethodInfo { get; }

	public MethodInvokerInfo(Func<object, object[], Task<object?>>? invoker, MethodInfo methodInfo)
	{
		Invoker = invoker;
		MethodInfo = methodInfo;
	}
}
