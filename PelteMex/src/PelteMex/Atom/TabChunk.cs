/*
 * Stands for one tab character in a line. It reads as "\t" for any index or range, and it writes
 * itself as {:tab} after any format tags.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// A tab: as wide as the way to the next tab stop.
    /// </summary>
    public class TabChunk : ContentChunk
    {
        public TabChunk(TextLine line, TextFormatting format, SpeechStyle style)
            : base(line, format, style)
        {
        }

        public static string EncodeMarkup()
        {
            return "{:tab}";
        }

        public override ContentChunk DeepCopyOf()
        {
            // Format and style are copied, so the copy is independent of this chunk.
            return new TabChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));
        }

        public override string CharacterAt(int idx)
        {
            // Every index gives the tab, so callers never get an empty string from this chunk.
            return "\t";
        }

        public override string GetText(int pos1, int pos2)
        {
            return "\t";
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup();
        }
    }
}
