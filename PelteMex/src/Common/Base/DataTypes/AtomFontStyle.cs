using System;

namespace Common.Base.DataTypes
{
    /// <summary>
    /// Font style bits. Regular, Normal and None are the same empty value, and Underlined and
    /// StrikeThrough are other names for Underline and Strikeout.
    /// </summary>
    [Flags]
    public enum AtomFontStyle
    {
        Regular = 0,
        Normal = Regular,
        None = Regular,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Underlined = Underline,
        Strikeout = 8,
        StrikeThrough = Strikeout
    }
}
