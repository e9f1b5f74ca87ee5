/*
 * Changes only the first character's case with invariant culture, lowering it for camelCase or
 * raising it for PascalCase, so "FooBar" becomes "fooBar".
 */
using System;
using System.Linq;
using System.Text;

namespace PelteMex.Rubicon.Interface.Javascript.JsConversion;

public static class PropertyNameConverter
{
	public static string ToCamelCase(this string name)
	{
		var chars = name.AsSpan();
		var builder = new StringBuilder(chars.Length);
		// An empty name has no index 0, so this throws.
		builder.Append(char.ToLowerInvariant(chars[0]));
		builder.Append(chars[1..].ToArray());
		return builder.ToString();
	}

	public static string ToPascalCase(string name)
	{
		var chars = name.AsSpan();
		var builder = new StringBuilder(chars.Length);
		builder.Append(char.ToUpperInvariant(chars[0]));
		builder.Append(chars[1..].ToArray());
		return builder.ToString();
	}
}
