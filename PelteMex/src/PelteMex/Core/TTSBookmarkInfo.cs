/*
 * Bundles the settings for highlighting text while it is spoken: a highlight type, two range
 * styles each paired with its own colour, and the callback to call at bookmarks.
 */
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>
    /// What to highlight while text is spoken, and whom to call at each bookmark.
    /// </summary>
    public class TTSBookmarkInfo
    {
        /// <summary>
        /// The setters are private, so the constructor fixes every value.
        /// </summary>
        public TTSHighlightType Type { get; private set; }
        public TTSRangeHighlightType Style1 { get; private set; }
        public Color Color1 { get; private set; }
        public TTSRangeHighlightType Style2 { get; private set; }
        public Color Color2 { get; private set; }
        public TTSBookmarkCallback Callback { get; private set; }

        public TTSBookmarkInfo(TTSHighlightType type, TTSRangeHighlightType style1, Color color1,
            TTSRangeHighlightType style2, Color color2, TTSBookmarkCallback callback)
        {
            Type = type;
            Style1 = style1;
            Color1 = color1;
            Style2 = style2;
            Color2 = color2;
            Callback = callback;
        }
    }
}
