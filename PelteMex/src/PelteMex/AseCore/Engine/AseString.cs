using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// Script numbers arrive as double and are clamped by BoundValue before indexing, so counts out
	/// of range never reach Substring.
	/// </summary>
	[ActionAttr(null, DescriptionKey = "StringClass_this_DescriptionKey", Category = ActionCategory.String)]
	public struct AseString
	{
		/// <summary>
		/// Bound and round a double value between lower and upper bounderies and return it as int.
		/// </summary>
		/// <param name="value">The double value to bound.</param>
		/// <param name="lowerBound">The lower endpoint of the boundery interval.</param>
		/// <param name="upperBound">The upper endpoint of the boundery interval.</param>
		/// <returns>The bounded value as int.</returns>
		
		[ActionAttr(SkipDeclaration = true)]
		public static int BoundValue(double value, int lowerBound, int upperBound)
		{
			// Clamps before the cast, so fractions truncate: BoundValue(2.7, 0, 5) is 2,
			// BoundValue(-3, 0, 5) is 0 and BoundValue(9, 0, 5) is 5.
			return (int)Math.Max(lowerBound, Math.Min(value, upperBound));
		}

		/// <summary>
		/// Extracts a specified number of characters from the beginning of a specified string value.
		/// </summary>
		/// <param name="value">The string value extract the characters from.</param>
		/// <param name="length">
		/// The length of the string to return. If length is larger than the length of the value, 
		/// the whole string is returned. If length is below zero, an empty string is returned.
		/// </param>
		/// <returns>The string with the first length characters from the specified string.</returns>
		[ActionAttr(DescriptionKey = "Left_DescriptionKey")]
		public static string Left(
			[ActionParam("Left_value_desc")]	string value,
			[ActionParam("Left_length_desc")]	double length)
		{
		   	if (value == null)
		   	{
		   		return null;
		   	}
			// The count is capped at value.Length: "abc" with 10 gives "abc", and with -1 gives
			// "".
			return value.Substring(0, BoundValue(length, 0, value.Length));
		}

		/// <summary>
		/// Extracts a specified number of characters from the end of a specified string value.
		/// </summary>
		/// <param name="value">The string value to extract the characters from.</param>
		/// <param name="length">
		/// The length of the string to return. If length is larger than the length of the value, 
		/// the whole string is returned. If length is below zero, an empty strings is returned.
		/// </param>
		/// <returns>The string with the last length characters from the specified string</returns>
		[ActionAttr(DescriptionKey = "Right_DescriptionKey")]
		public static string Right(
			[ActionParam("Right_value_desc")]	string value,
			[ActionParam("Right_length_desc")]	double length)
		{
		   	if (value == null)
		   	{
		   		return null;
		   	}
			var boundedLength = BoundValue(length, 0, value.Length);
			// The start index is the length minus the clamped count: "hello" with 2 gives
			// Substring(3, 2), which is "lo".
			return value.Substring(value.Length - boundedLength, boundedLength);
		}

		/// <summary>
		/// Extracts a substring from a specified string value at a specified character position.
		/// </summary>
		/// <param name="value">The string to evaluate.</param>
		/// <param name="start">The first character to be extracted.</param>
		/// <param name="length">
		/// The length of the substring. If length is larger than the length of the value, the whole string is 
		/// returned. If length is below zero, an empty string is returned.
		/// </param>
		/// <returns>The extracted substring with length length starting at character start.</returns>
		[ActionAttr(DescriptionKey = "Mid_DescriptionKey")]
		public static string Mid(
			[ActionParam("Mid_value_desc")]		string value,
			[ActionParam("Mid_start_desc")]		double start,
			[ActionParam("Mid_length_desc")]	double length)
		{
		   	if (value == null)
		   	{
		   		return null;
		   	}
			var valueLength = value.Length;
			// start is 1-based: "hello" with start 2 gives index 1. A start of 0 or below begins
			// at the first character, and a start past the end gives "".
			var boundedStart = BoundValue(start - 1, 0, valueLength);
			// Length is capped at what remains after start: "hello", start 2, length 10 gives
			// Substring(1, 4), which is "ello".
			valueLength = BoundValue(length, 0, valueLength - boundedStart);
			return value.Substring(boundedStart, valueLength);
		}

		/// <summary>
		/// Returns the length of the given value.
		/// </summary>
		/// <param name="value">The string whose length to return.</param>
		/// <returns>The length of the value as a number</returns>
		[ActionAttr(DescriptionKey = "StringLength_DescriptionKey")]
		public static double StringLength(
			[ActionParam("StringLength_value_desc")]	string value)
		{
			// Null counts as length 0.
			return value != null ? value.Length : 0;
		}

		/// <summary>
		/// Converts the given string into lower case.
		/// </summary>
		[ActionAttr(DescriptionKey = "ToLower_DescriptionKey")]
		public static String ToLower(
	        [ActionParam("ToLower_value_desc")]	string value)
        {
            // Uses the current culture. Unlike Left, Right and Mid, a null value is not handled
            // here.
            return value.ToLower();
        }

		/// <summary>
		/// Converts the given string into upper case.
		/// </summary>
		[ActionAttr(DescriptionKey = "ToUpper_DescriptionKey")]
		public static String ToUpper(
	        [ActionParam("ToUpper_value_desc")]	string value)
        {
            return value.ToUpper();
        }

		[ActionAttr(DescriptionKey = "ToNumber_DescriptionKey")]
		public static double ToNumber(
			[ActionParam("ToNumber_value_desc")] string value)
		{
			double d;
			// Invariant culture with NumberStyles.Number: "1,234.5" gives 1234.5. Null or
			// unparseable text gives 0, the same result as "0".
			if (Double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
				return d;

			// The 'TryParse' syntax does not allow return values. Just return 0 if not a number.
			return 0;
		}

		[ActionAttr(DescriptionKey = "SplitString_DescriptionKey")]
		public static AseListVar SplitString(
			[ActionParam("SplitString_value_desc")] string value, 
			[ActionParam("SplitString_delimiter_desc")] string delimiter)
		{
			Array seperators = new string[] { delimiter };
			// The whole delimiter string is one separator, and empty pieces are dropped: "a,,b"
			// with "," gives a and b. A null value is not handled here.
			object[] values = value.Split(seperators as string[], StringSplitOptions.RemoveEmptyEntries);			
			return new AseListVar(values);
		}

		[ActionAttr(DescriptionKey = "IsNullOrEmpty_DescriptionKey")]
		public static bool IsNullOrEmpty(
			[ActionParam("IsNullOrEmpty_value_desc")] string value)
		{
			return string.IsNullOrEmpty(value);
		}
	}
}
