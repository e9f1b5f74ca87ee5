/*
 * Converts incoming arguments, singly or as an array, to a target method's parameter types.
 */
using System;

namespace PelteMex.Rubicon.Interface.Javascript.JsConversion {
    public interface IParameterConverter {
        object[] ConvertParameters(object[] parameters, Type[] methodParameterTypes);
        object ConvertParameter(object parameter, Type methodParameterType);
    }
}
