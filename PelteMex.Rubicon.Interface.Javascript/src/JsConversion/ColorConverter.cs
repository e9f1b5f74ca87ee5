/*
 * Converts System.Drawing colors to and from hex strings in #RRGGBBAA order, with alpha last.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace PelteMex.Rubicon.Interface.Javascript.JsConversion;

public static class ColorConverter
{
	public static string ToColorString(this Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}{color.A:X2}";
	public static string? ToColorString(Color? color) => color == null ? null : ToColorString(color.Value);

	public static Color? FromColorString(string? s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return null;
		}
		//Remove the leading "#" if it exists.
		s = s.Replace("#", "");
		if (int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hexColor))
		{
			switch (s.Length)
			{
				//RGB
				case 6:
					// Six digits carry no alpha, so this overload sets it to 255: "#102030" gives
					// R=0x10, G=0x20, B=0x30.
					return Color.FromArgb((hexColor >> 16) & 0xFF, (hexColor >> 8) & 0xFF, hexColor & 0xFF);
				//RGBA
				case 8:
					// Alpha is the lowest byte: "FF000080" parses to a negative int, but the masks
					// still give A=0x80, R=0xFF, G=0, B=0.
					return Color.FromArgb(hexColor & 0xFF, (hexColor >> 24) & 0xFF, (hexColor >> 16) & 0xFF, (hexColor >> 8) & 0xFF);
			}
		}

		// Unparsable text and any other digit count, such as three, give null.
		return null;
	}
}
