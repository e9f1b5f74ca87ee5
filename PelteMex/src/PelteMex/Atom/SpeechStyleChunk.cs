/*
 * Marks in markup the point where a speech style begins and writes that style as a speechStyle
 * tag. TextLine.ChunkFromTag creates it while parsing and hands the same style instance on to the
 * chunks parsed after it.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// Marks where a speech style starts; the chunks after it carry the style.
    /// </summary>
    public class SpeechStyleChunk : ContentChunk
    {
        public SpeechStyleChunk(TextLine line, TextFormatting format, SpeechStyle style)
            : base(line, format, style)
        {
        }

        public static string EncodeMarkup(SpeechStyle style)
        {
            // A null style gives the bare {:speechStyle}; a style with Rate 2 gives {:speechStyle
            // rate=2}.
            return "{:speechStyle" + (style == null ? "" : style.ToString()) + "}";
        }

        public override ContentChunk DeepCopyOf()
        {
            // The style is copied, so the copy no longer shares the instance that chunks after the
            // original refer to.
            return new SpeechStyleChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(_speechStyle);
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }
}
