/*
 * Creates instances of T from untyped arguments by converting them to the constructor's declared
 * parameter types, then invoking it through reflection.
 */
using System.Linq;
using System.Reflection;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectProxies.MethodInvokers;

public class ConstructorInvoker<T>
{
	private readonly IParameterConverter _parameterConverter;

	public ConstructorInfo ConstructorInfo { get; }

	public ConstructorInvoker(IParameterConverter parameterConverter, ConstructorInfo constructorInfo)
	{
		_parameterConverter = parameterConverter;
		ConstructorInfo = constructorInfo;
	}

	public T Invoke(object[] parameters)
	{
		// Parameter types are read from ConstructorInfo on every call; the cast throws if the
		// constructed object is not a T.
		return (T) ConstructorInfo.Invoke(_parameterConverter.ConvertParameters(parameters, ConstructorInfo.GetParameters().Select(p => p.ParameterType).ToArray()));
	}
}
