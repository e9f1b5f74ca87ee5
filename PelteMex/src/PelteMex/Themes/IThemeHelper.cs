using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.Themes
{
    /// <summary>
    /// Helpers every themed drawing shares: the colour of a control state, the rectangle a border
    /// is drawn on and the text formatting of a prop.
    /// </summary>
    public static class IThemeHelper
    {
        /// <summary>
        /// Pressed states darken the colour by a fifth, hover states lighten it by a fifth, and
        /// disabled or inactive states grey it out half way to light grey. Transparent stays
        /// transparent.
        /// </summary>
        public static Color StateColor(this Color color, ControlState state)
        {
            if (color.A == 0)
                return color;

            switch (state)
            {
                case ControlState.Pressed:
                case ControlState.PressedFocus:
                case ControlState.PressedIndeterminate:
                case ControlState.ActivatedPressed:
                    return ThemeColor.Shade(color, -20);

                case ControlState.Hover:
                case ControlState.HoverIndeterminate:
                case ControlState.ActivatedHover:
                    return ThemeColor.Shade(color, 20);

                case ControlState.Disabled:
                case ControlState.ActivatedDisabled:
                case ControlState.Inactive:
                    int grey = (color.R * 30 + color.G * 59 + color.B * 11) / 100;
                    grey = (grey + 192) / 2;
                    return Color.FromArgb(color.A, grey, grey, grey);

                default:
                    return color;
            }
        }

        /// <summary>
        /// The rectangle a border of the given width is stroked on so it lies inside rect: inset by
        /// half the width, and the size taken down by the width (one more for an even width).
        /// </summary>
        public static void AdjustBorderRect(Rectangle rect, int borderWidth, out int x, out int y, out int w, out int h)
        {
            int insideInset = borderWidth / 2;
            int outsideInset = borderWidth;
            if (borderWidth % 2 == 0)
                outsideInset++;

            x = rect.X + insideInset;
            y = rect.Y + insideInset;
            w = rect.Width - outsideInset;
            h = rect.Height - outsideInset;
        }

        /// <summary>
        /// The font of the props where they set one, else of the class's props, else the theme's
        /// default text formatting.
        /// </summary>
        public static TextFormatting GetTextFormatting(ITheme theme, ThemeProp classProps, ThemeProp props)
        {
            ThemeProp source = classProps ?? props;
            if (source == null)
                return theme == null ? null : theme.DefaultTextFormatting;

            return new TextFormatting(
                new FontDescr(source.GetFontFamily(props), source.GetFontSize(props), source.GetFontStyle(props)),
                source.GetFontColor(props), source.GetFontBgColor(props));
        }
    }
}
