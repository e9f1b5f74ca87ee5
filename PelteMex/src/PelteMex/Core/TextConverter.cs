/*
 * Each typed extension method reads one kind of value. Points, sizes, rectangles and paddings
 * share Numbers, which splits the text and parses each part; colours go through the shared
 * ColorConverter. Parse and ToString(object, Type) choose among the same conversions by the Type
 * they are given, for callers that only know the type at run time. Writing goes through Join, the
 * counterpart of Numbers.
 */
using System;
using System.Drawing;
using System.Globalization;
using CommonRefactor.Base.DataTypes;
using ColorConverter = Common.NetStandard.ColorConverter;

namespace PelteMex.Core
{
    /// <summary>
    /// Turns the text of XML attributes and settings into values and back. Numbers use the
    /// invariant culture; points, sizes, rectangles and paddings are comma-separated numbers
    /// ("x,y", "w,h", "x,y,w,h", "left,top,right,bottom"); colours are "#RRGGBBAA" or "#RRGGBB".
    /// Text that does not convert gives the default value.
    /// </summary>
    public static class TextConverter
    {
        /// <summary>
        /// Without the invariant culture, a comma decimal separator would clash with the comma that
        /// separates list items.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static int Int(this string text, int defaultValue)
        {
            int value;
            // NumberStyles.Integer allows surrounding spaces and a leading sign, but no decimal
            // point or thousands separator. So " -3 " gives -3, while "1.5" and "1,000" give
            // defaultValue.
            return int.TryParse(text, NumberStyles.Integer, Invariant, out value) ? value : defaultValue;
        }

        public static bool Bool(this string text, bool defaultValue)
        {
            bool value;
            // bool.TryParse accepts "true" and "false" in any case. Other text such as "yes" or
            // "1" gives defaultValue, and null text is passed on as null, which also fails.
            return bool.TryParse(text == null ? null : text.Trim(), out value) ? value : defaultValue;
        }

        public static float Float(this string text, float defaultValue)
        {
            float value;
            // NumberStyles.Float allows a decimal point and an exponent but no thousands
            // separator. So "1e3" gives 1000, and "1,5" gives defaultValue.
            return float.TryParse(text, NumberStyles.Float, Invariant, out value) ? value : defaultValue;
        }

        public static double Double(this string text, double defaultValue)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, Invariant, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Names are matched without regard to case; a flags value may list several names
        /// separated by commas.
        /// </summary>
        public static object Enum(Type enumType, string text, object defaultValue)
        {
            object value;
            // Enum.TryParse also accepts numeric text. "5" converts even when no member has that
            // value.
            if (!string.IsNullOrWhiteSpace(text) && System.Enum.TryParse(enumType, text.Trim(), true, out value))
                return value;
            return defaultValue;
        }

        public static TEnum Enum<TEnum>(this string text, TEnum defaultValue) where TEnum : struct, System.Enum
        {
            TEnum value;
            if (!string.IsNullOrWhiteSpace(text) && System.Enum.TryParse(text.Trim(), true, out value))
                return value;
            return defaultValue;
        }

        public static Point Point(this string text)
        {
            float[] v = Numbers(text, 2);
            // The int cast truncates toward zero, so "2.7,-1.9" gives (2,-1). Bad text gives
            // (0,0), because this overload takes no default.
            return v == null ? System.Drawing.Point.Empty : new Point((int)v[0], (int)v[1]);
        }

        public static PointF PointF(this string text, PointF defaultValue)
        {
            float[] v = Numbers(text, 2);
            return v == null ? defaultValue : new PointF(v[0], v[1]);
        }

        public static SizeF SizeF(this string text)
        {
            float[] v = Numbers(text, 2);
            return v == null ? System.Drawing.SizeF.Empty : new SizeF(v[0], v[1]);
        }

        public static RectangleF RectangleF(this string text)
        {
            float[] v = Numbers(text, 4);
            // The four numbers are x, y, width and height, not right and bottom as in Padding.
            return v == null ? System.Drawing.RectangleF.Empty : new RectangleF(v[0], v[1], v[2], v[3]);
        }

        public static Rectangle Rectangle(this string text, Rectangle defaultValue)
        {
            float[] v = Numbers(text, 4);
            return v == null ? defaultValue : new Rectangle((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
        }

        public static Color Color(this string text)
        {
            Color? color = ColorConverter.FromColorString(text == null ? null : text.Trim());
            // A colour that does not convert gives Color.Empty, which callers can detect with
            // IsEmpty.
            return color.HasValue ? color.Value : System.Drawing.Color.Empty;
        }

        public static AtlasPadding Padding(this string text)
        {
            float[] v = Numbers(text, 4);
            return v == null ? AtlasPadding.Empty : new AtlasPadding((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
        }

        public static string ToString(Point value)
        {
            // The integers go through float, which holds every integer up to 16,777,216 in size
            // exactly.
            return Join(value.X, value.Y);
        }

        public static string ToString(SizeF value)
        {
            return Join(value.Width, value.Height);
        }

        public static string ToString(Rectangle value)
        {
            return Join(value.X, value.Y, value.Width, value.Height);
        }

        public static string ToString(RectangleF value)
        {
            return Join(value.X, value.Y, value.Width, value.Height);
        }

        public static string ToString(Color value)
        {
            return ColorConverter.ToColorString(value);
        }

        public static string ToString(AtlasPadding value)
        {
            return Join(value.Left, value.Top, value.Right, value.Bottom);
        }

        /// <summary>
        /// Writes a value of valueType in the form Parse reads back.
        /// </summary>
        public static string ToString(object value, Type valueType)
        {
            // Null gives an empty string. Parse then returns its default for most types, for
            // example when "" fails Convert.ChangeType for int.
            if (value == null)
                return string.Empty;
            if (valueType == typeof(Point)) return ToString((Point)value);
            // Size and PointF have no overload of their own, so they are joined here.
            if (valueType == typeof(Size)) { Size s = (Size)value; return Join(s.Width, s.Height); }
            if (valueType == typeof(SizeF)) return ToString((SizeF)value);
            if (valueType == typeof(PointF)) { PointF p = (PointF)value; return Join(p.X, p.Y); }
            if (valueType == typeof(Rectangle)) return ToString((Rectangle)value);
            if (valueType == typeof(RectangleF)) return ToString((RectangleF)value);
            if (valueType == typeof(Color)) return ToString((Color)value);
            if (valueType == typeof(AtlasPadding)) return ToString((AtlasPadding)value);
            // A bool is written in lower case; Parse reads either case.
            if (value is bool) return (bool)value ? "true" : "false";
            // Numbers and enums end up here. An enum is written as its name, or as names separated
            // by commas for a combination of flags, which Enum reads back.
            return Convert.ToString(value, Invariant);
        }

        /// <summary>
        /// Reads text as a value of valueType. Null text, or text that does not convert, gives
        /// defaultValue.
        /// </summary>
        public static object Parse(string text, Type valueType, object defaultValue)
        {
            if (text == null || valueType == null)
                return defaultValue;
            // A string is returned as given, without trimming.
            if (valueType == typeof(string)) return text;
            // The enum check comes first, so an enum never reaches Convert.ChangeType.
            if (valueType.IsEnum) return Enum(valueType, text, defaultValue);

            // The types are grouped by how many numbers they need: two here, four below.
            if (valueType == typeof(Point) || valueType == typeof(PointF) || valueType == typeof(Size) || valueType == typeof(SizeF))
            {
                float[] v = Numbers(text, 2);
                if (v == null) return defaultValue;
                if (valueType == typeof(Point)) return new Point((int)v[0], (int)v[1]);
                if (valueType == typeof(PointF)) return new PointF(v[0], v[1]);
                if (valueType == typeof(Size)) return new Size((int)v[0], (int)v[1]);
                // SizeF is the only type of the group left at this point.
                return new SizeF(v[0], v[1]);
            }
            if (valueType == typeof(Rectangle) || valueType == typeof(RectangleF) || valueType == typeof(AtlasPadding))
            {
                float[] v = Numbers(text, 4);
                if (v == null) return defaultValue;
                if (valueType == typeof(Rectangle)) return new Rectangle((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
                if (valueType == typeof(RectangleF)) return new RectangleF(v[0], v[1], v[2], v[3]);
                return new AtlasPadding((int)v[0], (int)v[1], (int)v[2], (int)v[3]);
            }
            if (valueType == typeof(Color))
            {
                Color? color = ColorConverter.FromColorString(text.Trim());
                return color.HasValue ? (object)color.Value : defaultValue;
            }
            if (valueType == typeof(bool))
            {
                bool b;
                return bool.TryParse(text.Trim(), out b) ? (object)b : defaultValue;
            }

            try
            {
                // Covers int, double and the other IConvertible types: "42" to int gives 42. Text
                // that does not fit, such as "4.2" for int, throws; so does a type with no
                // conversion from string. Either way the result is defaultValue.
                return Convert.ChangeType(text, valueType, Invariant);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static float[] Numbers(string text, int count)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // The count must match exactly. "1,2,3" read as a point gives null, as does "1,2,"
            // with its empty third part.
            string[] parts = text.Split(',');
            if (parts.Length != count)
                return null;
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
            {
                // Each part may have spaces around it, so "1, 2" gives 1 and 2. The out argument
                // writes straight into the array.
                if (!float.TryParse(parts[i], NumberStyles.Float, Invariant, out values[i]))
                    return null;
            }
            return values;
        }

        private static string Join(params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                parts[i] = values[i].ToString(Invariant);
            // Join(1.5f, 2f) gives "1.5,2".
            return string.Join(",", parts);
        }
    }
}
