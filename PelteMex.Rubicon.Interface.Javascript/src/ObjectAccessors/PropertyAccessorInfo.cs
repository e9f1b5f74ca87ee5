/*
 * Bundles a reflected property with getter and setter delegates that take the target instance
 * first; IsConvertableToJs is nullable and, unlike the rest, can change after construction.
 */
using System;
using System.Reflection;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;

public class PropertyAccessorInfo 
{
	public Func<object, object?> Getter { get; }
	public Action<object, object> Setter { get; }
	public PropertyInfo PropertyInfo { get; }
	public bool? IsConvertableToJs { get; set; }

	public PropertyAccessorInfo(Func<object, object?> getter, Action<object, object> setter, PropertyInfo propertyInfo, bool? isConvertableToJs)
	{
		Getter = getter;
		Setter = setter;
		PropertyInfo = propertyInfo;
		IsConvertableToJs = isConvertableToJs;
	}
}
