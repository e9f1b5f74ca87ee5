/*
 * Converts a value to a requested runtime Type and returns the result as object.
 */
using System;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IRendererValueConverter
    {
        object ConvertTo(object value, Type toType);
    }
}
