using System.Drawing;

namespace PelteMex.Atom
{
    /// <summary>
    /// How an input method highlights the item it is on.
    /// </summary>
    public class HighlightInfo
    {
        public HighlightStyle Style;
        public Color Color;

        public HighlightInfo(HighlightStyle style, Color color)
        {
            Style = style;
            Color = color;
        }
    }
}
