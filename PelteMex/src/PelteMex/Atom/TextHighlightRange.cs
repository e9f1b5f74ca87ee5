using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// A range of text drawn highlighted, e.g. the word being spoken.
    /// </summary>
    public class TextHighlightRange
    {
        public TTSRangeHighlightType HighlightType;
        public TextPosition Start;
        public TextPosition End;
        public Color Color;

        public TextHighlightRange(TTSRangeHighlightType highlightType, TextPosition start, TextPosition end, Color color)
        {
            HighlightType = highlightType;
            Start = start;
            End = end;
            Color = color;
        }
    }
}
