using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Design.AtomProperties
{
    /// <summary>
    /// Reads and writes an atom's property by the name its property list gives. A value from the
    /// front end that is not already of the property's type is converted from its text.
    /// </summary>
    public class AtomPropertyAccessor : IAtomPropertyAccessor
    {
        public AtomPropertyValue GetPropertyValue(Atom.Atom atom, string propertyName, AtomPropertyType type)
        {
            PropertyInfo info = atom.GetType().GetProperty(propertyName);
            return new AtomPropertyValue(propertyName, info?.CanRead == true ? info.GetValue(atom) : null, type);
        }

        public Task SetPropertyValue(Atom.Atom atom, AtomPropertyValue atomProperty)
        {
            PropertyInfo info = atom.GetType().GetProperty(atomProperty.Name);
            if (info == null || !info.CanWrite)
            {
                throw new ArgumentException($"{atom.GetType().Name} has no property {atomProperty.Name} to set");
            }
            info.SetValue(atom, Convert(atomProperty.Value, info.PropertyType));
            return Task.CompletedTask;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(PelteMex.Themes.ThemeColorRef))
            {
                // A colour comes as its name or #RRGGBB; the atom keeps it as a theme colour.
                return (PelteMex.Themes.ThemeColorRef)(System.Drawing.Color)Convert(value, typeof(System.Drawing.Color));
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value.ToString(), true);
            }
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(value.ToString());
            }
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
