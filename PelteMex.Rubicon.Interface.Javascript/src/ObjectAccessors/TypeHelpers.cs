using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PelteMex.Rubicon.Interface.Javascript.ObjectAccessors;

/// <summary>
/// Provides several methods for retrieving members on a type that also go up the interface tree.
/// </summary>
public static class TypeHelpers
{
	/// <summary>
	/// BindingFlags.InvokeMethod limits the matched members to methods, so the cast holds for the
	/// members returned.
	/// </summary>
	public static IEnumerable<MethodInfo> GetMethodGroup(Type type, string methodName, BindingFlags flags)
	{
		//Note: We need to call Cast here because OfType<MethodInfo> hangs forever.
		return GetTypesToCheck(type).SelectMany(t => t.GetMember(methodName, flags | BindingFlags.InvokeMethod)).Where(x => x != null).Cast<MethodInfo>();
	}

	public static IEnumerable<MethodInfo> GetMethods(Type type, BindingFlags flags)
	{
		return GetTypesToCheck(type).SelectMany(t => t.GetMethods(flags)).Where(x => x != null);
	}

	public static EventInfo? GetEvent(Type type, string eventName)
	{
		return GetTypesToCheck(type).Select(t => t.GetEvent(eventName)).FirstOrDefault(x => x != null);
	}

	public static IEnumerable<EventInfo> GetEvents(Type type, BindingFlags flags)
	{
		return GetTypesToCheck(type).SelectMany(t => t.GetEvents(flags)).Where(x => x != null);
	}

	public static PropertyInfo? GetProperty(Type type, string propertyName, BindingFlags flags)
	{
		return GetTypesToCheck(type).Select(t => t.GetProperty(propertyName, flags)).FirstOrDefault(x => x != null);
	}

	public static IEnumerable<PropertyInfo> GetProperties(Type type, BindingFlags flags)
	{
		return GetTypesToCheck(type).SelectMany(t => t.GetProperties(flags)).Where(x => x != null);
	}

	/// <summary>
	/// For interfaces, plain reflection skips inherited interface members, so the whole base
	/// interface tree is walked. Shared bases may appear more than once, so results can contain
	/// duplicates.
	/// </summary>
	static IEnumerable<Type> GetTypesToCheck(Type type)
	{
		IEnumerable<Type> result = new[] {type};

		if (type.IsInterface)
		{
			//We don't know the implementation here, so we also need to check our base interfaces.
			result = result.Concat(type.GetInterfaces().SelectMany(GetTypesToCheck));
		}

		return result;
	}
}
