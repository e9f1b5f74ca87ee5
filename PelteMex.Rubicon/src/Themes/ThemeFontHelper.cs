using System;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using PelteMex.Core;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// Provides font size conversion between points and pixels.
    /// </summary>
    public static class ThemeFontHelper
    {
        /// <summary>
        /// Does a deep copy of a ThemeProp's font property to the pixel equivalent.
        /// </summary>
        /// <param name="helper">The ThemePropHelper.</param>
        /// <returns>The new deep copied Theme.</returns>
        public static ThemeProp ConvertThemePropFontToPixels(ThemePropHelper helper)
        {
            // The props are cloned before conversion because the conversion overwrites FontSize in
            // place.
            return ConvertThemePropFontToPixels((ThemeProp)((ThemeProp)helper).Clone());
        }

        /// <summary>
        /// Does the actual conversion.
        /// </summary>
        /// <param name="props">Props to convert.</param>
        public static ThemeProp ConvertThemePropFontToPixels(ThemeProp props)
        {
            int value = PointsToPixels((int)props.FontSize);
            // Both values of the reference are set to the same pixel size.
            props.FontSize = new ThemeIntRef(value, value);
            return props;
        }

        public static int PointsToPixels(int value)
        {
            // Points are scaled by 4/3 and rounded down; 12 points gives 16 pixels and 10
            // points gives 13.
            return (int)(Math.Floor(value * 4.0 / 3.0));
        }
    }
}
