/*
 * Base for reflection-backed invokers: it stores a delegate that calls the target method and that
 * method's parameter types, and subclasses decide how the raw result becomes the task that Invoke
 * returns.
 */
using System;
using System.Threading.Tasks;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

public abstract class MethodInvokerBase<TInvokerReturn> : IMethodInvoker
{
	private readonly IParameterConverter _parameterConverter;
	private readonly Func<object, object[], TInvokerReturn> _invoker;
	private readonly Type[] _parameterTypes;

	public abstract Task<object> Invoke(IObjectProxy proxy, object[] parameters);

	protected MethodInvokerBase(IObjectProxyServices services, Func<object, object[], TInvokerReturn> invoker, Type[] parameterTypes)
	{
		_parameterConverter = services.ParameterConverter;
		_invoker = invoker;
		_parameterTypes = parameterTypes;
	}


	protected TInvokerReturn InvokeMethod(object instance, object[] parameters)
	{
		// Arguments are converted to the declared parameter types before the delegate runs, so
		// subclasses pass JS values unchanged.
		return _invoker(instance, _parameterConverter.ConvertParameters(parameters, _parameterTypes));
	}
}
