/*
 * Checks the JS value conversions. Colours travel as "#RRGGBBAA" strings with alpha last. Flag
 * enums travel as arrays of member names and plain enums as a single name. Member names change
 * case on the first letter only.
 */
using System;
using System.Drawing;
using PelteMex.Rubicon.Interface.Javascript.JsConversion;
using Xunit;
using ColorConverter = PelteMex.Rubicon.Interface.Javascript.JsConversion.ColorConverter;

namespace Embedded.Tests.InterfaceJavascript
{
	public class JsConversionTests
	{
		[Flags]
		public enum Access { None = 0, Read = 1, Write = 2 }

		[Fact]
		public void ColoursTravelAsRgbaStrings()
		{
			var halfRed = Color.FromArgb(128, 255, 0, 0);
			// Alpha 128 is 0x80 and is written last: "#FF000080".
			Assert.Equal("#FF000080", halfRed.ToColorString());
			Assert.Equal(halfRed, ColorConverter.FromColorString("#FF000080"));
			// Six hex digits without '#' are read as fully opaque.
			Assert.Equal(Color.FromArgb(0, 255, 0), ColorConverter.FromColorString("00FF00"));
			// A string of the wrong length converts to null instead of throwing.
			Assert.Null(ColorConverter.FromColorString("#12345"));
		}

		[Fact]
		public void FlagsTravelAsArraysAndPlainEnumsAsNames()
		{
			Assert.Equal(new[] { "Read", "Write" }, EnumConverter.ToString(Access.Read | Access.Write, typeof(Access)));
			// Names are matched regardless of case ("read" finds Read), and the matched flags are
			// combined.
			Assert.Equal(Access.Read | Access.Write, EnumConverter.FromArray(new[] { "read", "Write" }, typeof(Access)));
			// An empty array gives null, not the None value.
			Assert.Null(EnumConverter.FromArray(new string[0], typeof(Access)));
			Assert.Equal("Monday", EnumConverter.ToString(DayOfWeek.Monday, typeof(DayOfWeek)));
		}

		[Fact]
		public void NamesChangeCaseOnTheFirstLetterOnly()
		{
			Assert.Equal("instanceKey", "InstanceKey".ToCamelCase());
			Assert.Equal("InstanceKey", PropertyNameConverter.ToPascalCase("instanceKey"));
		}
	}
}
