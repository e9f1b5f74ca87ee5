/*
 * A script-visible type with a name, a value-type flag, and a check and a conversion to a given
 * .NET type.
 */
using System;

namespace PelteMex.AseCore.Engine
{
	public interface IAseType
	{
		string Name { get; }
		bool IsValueType { get; }
		bool CanConvertToType(Type destType);
		object ConvertToType(Type destType);
	}
}
