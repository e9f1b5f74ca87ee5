/*
 * Converts enum values to their JS form and back: plain enums become their name string, while
 * [Flags] enums become a string array with one entry per set flag.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace PelteMex.Rubicon.Interface.Javascript.JsConversion;

public class EnumConverter
{
	/// <summary>
	/// Caches per enum type whether it has FlagsAttribute, so reflection runs once per type; if two
	/// threads both miss, TryAdd keeps the first result.
	/// </summary>
	static readonly ConcurrentDictionary<Type, bool> HasFlags = new();

	public static readonly string[] FlagsSplit = [", "];

	public static object? ToString(object? value, Type enumType)
	{
		if (!HasFlags.TryGetValue(enumType, out var hasFlags))
		{
			hasFlags = enumType.GetCustomAttribute(typeof(FlagsAttribute)) != null;

			HasFlags.TryAdd(enumType, hasFlags);
		}

		//Flags are represented as arrays in JS.
		if (!hasFlags)
		{
			return value!.ToString();
		}

		return value!.ToString()!.Split(FlagsSplit, StringSplitOptions.None);
	}

	public static object FromArray(string[]? enumStrings, Type enumType)
	{
		//Return the default nullable enum if this is empty.
		if (enumStrings == null || enumStrings.Length == 0)
			return Activator.CreateInstance(typeof(Nullable<>).MakeGenericType(enumType))!;

		// Rejoins the names with ", " so Enum.Parse combines them as flags, ignoring case; an
		// unknown name throws.
		return Enum.Parse(enumType, string.Join(", ", enumStrings), true);
	}
}
