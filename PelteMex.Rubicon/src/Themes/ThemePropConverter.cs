using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Themes
{
    /// <summary>
    /// The current values of theme references for drawing; a colour reference that holds no
    /// colour gives null.
    /// </summary>
    public static class ThemePropConverter
    {
        public static Color? Convert(ThemeColorRef clrRef)
        {
            Color color = clrRef.CurVal;
            return color.IsEmpty ? (Color?)null : color;
        }

        public static int Convert(ThemeIntRef intRef)
        {
            return intRef.CurVal;
        }

        public static T Convert<T>(ThemeEnumRef<T> enumRef) where T : struct
        {
            return enumRef.CurVal;
        }
    }
}
