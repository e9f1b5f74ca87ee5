/*
 * Turns .NET objects into values the JS side can hold. Values already JS-ready pass through, and
 * colours, enums and images become strings. Callbacks and events become their delegates, and bare
 * delegates become null. Dictionaries and other enumerables are converted element by element. Any
 * other object becomes a camelCase-keyed dictionary built from its property accessors, with each
 * property value converted by the same rules. A reference-equality set of the objects on the
 * current path is copied at each level, so that an object reappearing beneath itself throws
 * instead of recursing forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;
using PelteMex.Rubicon.Electron.ObjectAccessors;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Images;

namespace PelteMex.Rubicon.Electron.JsConversion
{
    public static class ObjectConverter
    {
        /// <summary>
        /// Returns true when values of the type can pass through unchanged, null for object, whose
        /// answer depends on the runtime value, and false otherwise. For example, int[] gives true,
        /// object[] falls through to false, Dictionary&lt;string,int&gt; gives true, and
        /// Dictionary&lt;string,object&gt; gives false because the null for object counts as false.
        /// </summary>
        public static bool? IsConvertableToJs(Type t)
        {
            if (t.IsPrimitive) return true;

            if (t.IsArray)
            {
                var arrayResult = IsConvertableToJs(t.GetElementType());
                if (arrayResult == true)
                {
                    return true;
                }
            }
            
            if (t == typeof(string)) return true;
            if (t == typeof(decimal)) return true;
            if (t == typeof(DateTime)) return true;

            if (t == typeof(object))
            {
                return null;
            }
            
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var isValidDictionary = t.GetGenericArguments().All(x => (IsConvertableToJs(x)??false));
                if (isValidDictionary) return true;
            }
            
           
            return false;
        }

        public static object ToJsValue(this object obj)
        {
            var objHash = new HashSet<object>(new ReferenceComparer());

            return ToJsValue(obj, objHash);
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            /// <summary>
            /// Equality is by reference, but the hash uses the object's own GetHashCode, so a type
            /// whose hash changes while it is in the set would not be found again.
            /// </summary>
            public int GetHashCode(object obj) => obj?.GetHashCode() ?? 0;
        }

        private static object ToJsValue(object obj, HashSet<object> objectHash)
        {
            //To get around recursion issues, we make copies of the reference tracker and pass them back and forth
            //This is poor mans immutable reference tracking.  We recursively convert both the properties and children
            //of enumerables which can make it harder to detect recursion between objects and their children.  There
            //may be a better way to do this in the future

            objectHash = new HashSet<object>(objectHash);
            
            if (obj == null)
            {
                return null;
            }

            // Delegates are tested before the Rubicon wrappers, so a bare delegate always yields
            // null.
            if (obj is Delegate)
            {
                //All JsCallbacks go on Rubicon wrappers.  If anyone adds an event or callback proxy to a non-wrapped
                //type, That'll be their bad.
                return null;
            }
            if (obj is RubiconCallback rubiconCallback)
            {
                return rubiconCallback.Callback;
            }
            
            if (obj is RubiconEvent rubiconEvent)
            {
                return rubiconEvent.RegisterHandler;
            }
            
            if (obj is Color color)
            {
                return color.ToColorString();
            }

            if (obj is Enum)
            {
                return EnumConverter.ToString(obj, obj.GetType());
            }
            
            if (obj is IImage image)
            {
                return image.ToDataUrl();
            }

            // This check comes after the special cases above, so an enum or colour never reaches
            // it.
            var isConvertableToJs = IsConvertableToJs(obj.GetType());
            
            // Values that pass through are returned by reference, for example a
            // Dictionary<string,int> is not copied.
            if (isConvertableToJs == true)
            {
                return obj;
            }

            if (obj is IDictionary d)
            {
                // Keys become strings through ToString, so two keys with equal text make
                // ToDictionary throw.
                return d.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => ToJsValue(d[k], objectHash));
            }

            // Every non-dictionary enumerable, lists included, becomes an object[].
            if (obj is IEnumerable e)
            {
                return e.Cast<object>().Select(o => ToJsValue(o, objectHash)).ToArray();
            }

            // Only objects that reach the dictionary path are ever added to the set, so a cycle is
            // detected only when it passes through such an object.
            if (objectHash.TryGetValue(obj, out var _))
            {
                throw new InvalidOperationException($"Tried to convert a recursive object.  Recursive on {obj.GetType().Name}");
            }
            
            // The object is added before its properties are read, so a property leading back to it
            // is caught.
            objectHash.Add(obj);
            return ToJsDictionary(obj, objectHash);
        }

        /// <summary>
        /// Builds a dictionary from the cached accessors of the runtime type, with one entry for
        /// each accessor.
        /// </summary>
        private static IDictionary<string, object> ToJsDictionary(object obj, HashSet<object> objHash)
        {
            if (obj == null)
            {
                return null;
            }
            
            var accessors = PropertyAccessorBuilder.GetPropertyAccessors(obj.GetType());
            
            var rVal = new Dictionary<string, object>(accessors.Count);
            foreach (var (key, v) in accessors)
            {
                var pInfo = v;
                var pValue = pInfo.Getter(obj);

                if (pValue != null)
                {
                    // An accessor's precomputed flag wins when it is set; otherwise the runtime
                    // type decides, and unknown counts as needing conversion. Null values are
                    // stored as null without any check.
                    pValue = (pInfo.IsConvertableToJs ?? (IsConvertableToJs(pValue.GetType())??false))
                        ? pValue
                        : ToJsValue(pValue, objHash);
                }
                
                // Names are camel-cased for JS, the reverse of the PascalCase applied on the way
                // in.
                rVal.Add(key.ToCamelCase(), pValue);
            }

            return rVal;
        }
    }
}
