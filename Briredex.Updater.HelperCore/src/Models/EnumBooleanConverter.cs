/*
 * Compares a bound value's string form with the converter parameter, ignoring case, to produce a
 * boolean. Turning that boolean back into a value yields the parameter's string.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Briredex.Updater.HelperCore.Models
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter reads as false instead of throwing.
            if (value == null || parameter == null)
                return false;
            
            string enumString = parameter.ToString();
            return value.ToString().Equals(enumString, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return BindingOperations.DoNothing;
            
            // Returning DoNothing when the boolean is false leaves the source untouched, so only a
            // change to true writes the parameter string back.
            if(!System.Convert.ToBoolean(value))
                return BindingOperations.DoNothing;
            
            return parameter.ToString();
        }
    }
}
