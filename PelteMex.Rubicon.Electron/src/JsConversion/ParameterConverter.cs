/*
 * Converts JS call arguments to a method's parameter types by passing each one, paired by
 * position, to JsValueConverter.ConvertTo.
 */
using System;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;

namespace PelteMex.Rubicon.Electron.JsConversion
{
    public class ParameterConverter : IParameterConverter
    {
        private readonly JsValueConverter _jsValueConverter;

        public ParameterConverter(JsValueConverter jsValueConverter)
        {
            _jsValueConverter = jsValueConverter;
        }

        public object[] ConvertParameters(object[] parameters, Type[] methodParameterTypes)
        {
            // A null argument list becomes an empty array rather than an error.
            if (parameters == null)
            {
                return Array.Empty<object>();
            }
            
            // Extra arguments are dropped and missing ones shorten the result: three arguments for
            // two parameters yield two converted values, and one argument for two parameters
            // yields one.
            var paramCount = Math.Min(parameters.Length, methodParameterTypes.Length);
            var convertedParams = new object[paramCount];
            for (int i = 0; i < paramCount; i++)
            {
                convertedParams[i] = ConvertParameter(parameters[i], methodParameterTypes[i]);
            }

            return convertedParams;
        }

        public object ConvertParameter(object parameter, Type methodParameterType)
        { 
            return _jsValueConverter.ConvertTo(parameter, methodParameterType);
        }
    }
}
