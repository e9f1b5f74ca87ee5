/*
 * Converts values arriving from the renderer into .NET types. ConvertKeys first normalises the raw
 * value: a proxy marker dictionary becomes the tracked instance, other dictionaries get PascalCase
 * keys recursively, and arrays of non-primitive elements are converted element by element. The
 * result then goes to an AutoMapper mapper, whose custom maps handle dates, colours, images, enum
 * flag arrays and script blocks. ScriptBlockConverter receives this converter so that it can
 * convert the nested enum and array fields itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.Atom.Render;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.ObjectProxies;
using PelteMex.Rubicon.Rubicon;
using AutoMapper;
using ColorConverter = PelteMex.Rubicon.Interface.Javascript.JsConversion.ColorConverter;

namespace PelteMex.Rubicon.Electron.JsConversion
{
    public class JsValueConverter : IRendererValueConverter
    {
        private readonly IObjectProxyTracker _proxyTracker;
        private readonly IMapper _mapper;

        /// <summary>
        /// AutoMapper setup: dictionaries map onto objects by member name, and assignable values pass
        /// through, with no type maps; only the special cases are registered here.
        /// </summary>
        public JsValueConverter(IObjectProxyTracker proxyTracker)
        {
            _proxyTracker = proxyTracker;
            var config = new MapperConfiguration(cfg =>
            {
                // DateTime.Parse throws FormatException on text it cannot read, and that exception
                // reaches the caller of ConvertTo.
                cfg.CreateMap<string, DateTime>().ConvertUsing(s => DateTime.Parse(s));
                cfg.CreateMap<IImage, string>().ConvertUsing(i => i.ToDataUrl());
                cfg.CreateMap<Color, string>().ConvertUsing(c => ColorConverter.ToColorString(c));
                cfg.CreateMap<Color?, string>().ConvertUsing(c => ColorConverter.ToColorString(c));
                // An unrecognised colour string becomes Transparent for a plain Color, but the
                // nullable map just below keeps it as null.
                cfg.CreateMap<string, Color>().ConvertUsing(s => ColorConverter.FromColorString(s) ?? Color.Transparent);
                cfg.CreateMap<string, Color?>().ConvertUsing(s => ColorConverter.FromColorString(s));
                // The enum type is read from the destination value rather than from the map, so
                // non-string array entries are dropped by OfType before FromArray runs.
                cfg.CreateMap<IEnumerable<object>, Enum>().ConvertUsing((s, e, rc) =>
                    (Enum) EnumConverter.FromArray(s.OfType<string>().ToArray(), e.GetType()));
                // Script block dictionaries need PascalCase keys here, which ConvertKeys has
                // already produced by the time mapping starts.
                cfg.CreateMap<IDictionary<string, object>, ScriptBlock>()
                    .ConvertUsing(new ScriptBlockConverter(this));
            });
            _mapper = config.CreateMapper();
        }

        public object ConvertTo(object value, Type toType)
        {
            value = ConvertKeys(value);
            // A top-level enum is mapped onto a default value, whose type the array map reads.
            if (toType.IsEnum)
            {
                return _mapper.Map(value, Enum.ToObject(toType, 0), value?.GetType() ?? typeof(object), toType);
            }
            // A null value is mapped with object as its source type, because no runtime type can
            // be read from it.
            return _mapper.Map(value, value?.GetType() ?? typeof(object), toType);
        }

        public void ConvertTo(object value, object destination)
        {
            value = ConvertKeys(value);
            // The destination is filled in place, so it must not be null, since GetType is called
            // on it.
            _mapper.Map(value, destination, value?.GetType() ?? typeof(object), destination.GetType());
        }

        /// <summary>
        /// Rebuilds a raw renderer value: proxy references are resolved, dictionary keys are
        /// converted recursively, and everything else is returned as it came in.
        /// </summary>
        public object ConvertKeys(object value)
        {
            if (value is IDictionary<string, object> dict)
            {
                // A dictionary holding this marker key stands for a .NET object tracked by the
                // proxy tracker, not for data, so it is returned directly without key conversion.
                if (dict.TryGetValue("ProxyInstanceKey:BEEBF0A0-8C82-48B9-95C1-33E583CD9C9C", out var instanceKey))
                {
                    if (instanceKey is string stringKey)
                    {
                        value = _proxyTracker.GetProxy(stringKey)?.Instance;
                    }
                    
                    if (instanceKey == null)
                    {
                        throw new InvalidOperationException("No valid instance key passed in, did you try passing in a non-proxyable object?");
                    }
                    
                    if (value == null)
                    {
                        throw new NullReferenceException($"Could not find proxied instance on .Net side for {instanceKey}");
                    }

                    return value;
                }
                else
                {
                    DebugValidate(instanceKey, value);
                }

                // Each key goes through ToPascalCase and each value through ConvertKeys; if two
                // keys convert to the same name, ToDictionary throws ArgumentException.
                value = dict.Keys.ToDictionary(PropertyNameConverter.ToPascalCase, k => ConvertKeys(dict[k]));
            }
            else if (value is string) 
            {
                // Strings are IEnumerable of char, so they must return here before the enumerable
                // branch below.
                return value;
            }
            else if (value is IEnumerable i)
            {
                var itemType = value.GetType();
                // Only types with an element type, that is arrays, are walked, and only when that
                // element is non-primitive. For example, an object[] of dictionaries becomes a
                // lazy sequence of converted items, while an int[] or a List stays as it is.
                if (itemType.HasElementType && !itemType.GetElementType().IsPrimitive)
                {
                    value = i.Cast<object>().Select(ConvertKeys);
                }
            }

            return value;
        }

        /// <summary>
        /// The Conditional attribute removes every call to this method from builds without DEBUG
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugValidate(object instanceKey, object value)
        {
            var strKey = instanceKey as string ?? "";
            if (value == null && strKey.StartsWith(":"))
            {
                throw new InvalidOperationException($"Attempted to pass in a non-proxiable type {strKey.Substring(1, strKey.Length-1)}.  You need to add the ${nameof(RubiconObjectProxyableAttribute)} to class if you want it to be passed back and forth");
            }
        }
    }
}
