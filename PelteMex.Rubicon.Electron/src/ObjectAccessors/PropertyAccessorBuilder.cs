/*
 * Compiles a getter for each property, and a setter when the property is writable, then keeps the
 * result per type in a concurrent cache so reflection and compilation run once. If two threads ask
 * for a new type at once, both may build a dictionary, but GetOrAdd keeps only one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;

namespace PelteMex.Rubicon.Electron.ObjectAccessors
{
    /// <summary>
    /// The public readable instance properties of a type by their .NET name, built once per type. Indexers are left
    /// out; a property seen again through a base interface keeps its first accessor.
    /// </summary>
    public static class PropertyAccessorBuilder
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyAccessorInfo>> Cache = new ConcurrentDictionary<Type, Dictionary<string, PropertyAccessorInfo>>();

        public static Dictionary<string, PropertyAccessorInfo> GetPropertyAccessors(Type type)
        {
            return Cache.GetOrAdd(type, BuildPropertyAccessors);
        }

        private static Dictionary<string, PropertyAccessorInfo> BuildPropertyAccessors(Type type)
        {
            var accessors = new Dictionary<string, PropertyAccessorInfo>();
            foreach (var property in TypeHelpers.GetProperties(type, BindingFlags.Public | BindingFlags.Instance))
            {
                // Write-only properties have no getter to compile. Indexers need arguments that
                // the Func<object, object> shape cannot pass.
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || accessors.ContainsKey(property.Name))
                    continue;

                var instance = Expression.Parameter(typeof(object), "instance");
                var value = Expression.Parameter(typeof(object), "value");
                // The cast is to the declaring type, so properties found through a base interface
                // bind against that interface.
                var member = Expression.Property(Expression.Convert(instance, property.DeclaringType), property);
                var getter = Expression.Lambda<Func<object, object>>(Expression.Convert(member, typeof(object)), instance).Compile();
                // The setter casts the value to PropertyType, so a boxed value of another type
                // fails when the setter is called.
                var setter = property.CanWrite
                    ? Expression.Lambda<Action<object, object>>(Expression.Assign(member, Expression.Convert(value, property.PropertyType)), instance, value).Compile()
                    : null;
                accessors.Add(property.Name, new PropertyAccessorInfo(getter, setter, property, null));
            }

            return accessors;
        }
    }
}
