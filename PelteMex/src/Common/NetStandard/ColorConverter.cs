/*
 * Converts between System.Drawing colors and hex strings ordered red, green, blue, alpha. Writing
 * always emits '#' and eight uppercase digits. Reading accepts six digits (opaque) or eight (with
 * alpha), with or without '#', and returns null for anything else.
 */
using System.Drawing;
using System.Globalization;

namespace Common.NetStandard
{
    public static class ColorConverter
    {
        #region Public
        public static string ToColorString(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.R, color.G, color.B, color.A);
        }

        public static string ToColorString(Color? color)
        {
            return color.HasValue ? ToColorString(color.Value) : null;
        }

        public static Color? FromColorString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            s = s.Replace("#", "");
            // For eight digits such as "#FF000080", the top byte becomes red 255, the next two
            // give green 0 and blue 0, and the lowest byte gives alpha 128.
            if (int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hex))
            {
                if (s.Length == 6)
                    return Color.FromArgb((hex >> 16) & 255, (hex >> 8) & 255, hex & 255);
                if (s.Length == 8)
                    return Color.FromArgb(hex & 255, (hex >> 24) & 255, (hex >> 16) & 255, (hex >> 8) & 255);
            }
            return null;
        }
        #endregion
    }

}
