/*
 * Gives script values their default behavior: a shallow clone, no loading from text, saving as
 * ToString's output, and conversion only to string. Font properties read as empty and ignore
 * writes unless a subclass overrides them. The static CanConvertToType and ConvertToType decide
 * whether any object fits a .NET parameter type and convert it. Both try their cases in the same
 * order: null, assignability, the value's own IAseType conversion, then string, enum, bool and
 * numeric targets.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseActionCommon;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// Base of the script value types (size, position, font, ...), and the conversions the engine
	/// applies when it matches script values to an action's parameters.
	/// </summary>
	public abstract class AseType : IAseType
	{
		/// <summary>
		/// The host's list of actions it can carry out; with none set, every action is supported.
		/// </summary>
		public static ISupportedActionService SupportedActionService { get; set; }

		public virtual string Name { get { return GetType().Name; } }

		/// <summary>
		/// Value types are copied when they are handed to a macro.
		/// </summary>
		public virtual bool IsValueType { get { return false; } }

		public virtual AseType Clone()
		{
			// MemberwiseClone copies fields shallowly, so a subclass with reference fields shares
			// them with its clone unless it overrides Clone.
			return (AseType)MemberwiseClone();
		}

		public virtual bool Load(XPathNavigator node, string valStr)
		{
			// False means the text could not be read into this type.
			return false;
		}

		public virtual bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			valStr = ToString();
			return true;
		}

		public virtual bool CanConvertToType(Type destType)
		{
			return destType == typeof(string);
		}

		public virtual object ConvertToType(Type destType)
		{
			return (destType == typeof(string)) ? ToString() : null;
		}

		#region Font properties (types that carry a font override them)

		public virtual string FontFace
		{
			get { return null; }
			set { }
		}

		public virtual double FontSize
		{
			get { return 0; }
			set { }
		}

		public virtual bool FontBold
		{
			get { return false; }
			set { }
		}

		public virtual bool FontItalic
		{
			get { return false; }
			set { }
		}

		public virtual bool FontUnderline
		{
			get { return false; }
			set { }
		}

		public virtual bool FontStrikethrough
		{
			get { return false; }
			set { }
		}

		#endregion

		public static bool IsActionSupported(object data, string actionName)
		{
			return SupportedActionService == null || SupportedActionService.IsActionSupported(actionName, data);
		}

		#region Conversions

		public static bool CanConvertToType(object srcObj, Type srcType, bool srcIsThis, Type destType)
		{
			if (destType == null)
				return false;

			// A null value fits any parameter that can hold null.
			if (srcObj == null)
				return !destType.IsValueType || Nullable.GetUnderlyingType(destType) != null;

			// A value whose type already fits, such as an AsePosition passed to an AseType
			// parameter, is accepted without conversion.
			if (destType.IsAssignableFrom(srcType))
				return true;

			IAseType aseType = srcObj as IAseType;
			// A script value decides for itself, and none of the rules below are tried for it. By
			// default that allows only string.
			if (aseType != null)
				return aseType.CanConvertToType(destType);

			if (destType == typeof(string))
				return true;

			if (destType.IsEnum)
				return IsNumber(srcObj) || (srcObj is string && TryParseEnum(destType, (string)srcObj, out _));

			if (destType == typeof(bool))
				return srcObj is bool || IsNumber(srcObj) || (srcObj is string && bool.TryParse((string)srcObj, out _));

			if (IsNumberType(destType))
			{
				if (IsNumber(srcObj) || srcObj is bool)
					return true;

				double d;
				// Strings are parsed with the invariant culture and without thousands separators,
				// so "1.5" passes but "1,5" does not.
				return srcObj is string && double.TryParse((string)srcObj, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			}

			return false;
		}

		public static object ConvertToType(object srcObj, Type srcType, bool srcIsThis, Type destType)
		{
			// Returns the value unchanged when it is null, the target type is null, or the value
			// already fits. Null is not turned into a value type's default here.
			if (srcObj == null || destType == null || destType.IsAssignableFrom(srcType))
				return srcObj;

			IAseType aseType = srcObj as IAseType;
			if (aseType != null)
				return aseType.ConvertToType(destType);

			if (destType == typeof(string))
				return (srcObj is double) ? ((double)srcObj).ToString(CultureInfo.InvariantCulture) : srcObj.ToString();

			if (destType.IsEnum)
			{
				object enumValue;
				if (srcObj is string && TryParseEnum(destType, (string)srcObj, out enumValue))
					return enumValue;

				// A string that names no member falls through to Convert.ToInt64. That parses
				// numeric text such as "2" and throws on other text such as "blue".
				return Enum.ToObject(destType, Convert.ToInt64(srcObj, CultureInfo.InvariantCulture));
			}

			// Convert.ChangeType throws for values it cannot convert, for example the string "abc"
			// to int.
			return Convert.ChangeType(srcObj, destType, CultureInfo.InvariantCulture);
		}

		private static bool TryParseEnum(Type enumType, string value, out object result)
		{
			return Enum.TryParse(enumType, value, true, out result);
		}

		private static bool IsNumber(object obj)
		{
			return obj != null && IsNumberType(obj.GetType());
		}

		private static bool IsNumberType(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					// Enums report their underlying integer type code, so they are excluded here.
					// Char, bool and DateTime do not count as numbers.
					return !type.IsEnum;
			}

			return false;
		}

		#endregion
	}
}
