/*
 * A content chunk for one keyboard key: its markup is the fixed {:keyboardKey} tag, with the
 * format tag before it when formatting is asked for. Copying gives it new format and speech-style
 * objects, and it can be selected.
 */
namespace PelteMex.Atom
{
    /// <summary>
    /// A keyboard key placed in the text.
    /// </summary>
    public class KeyChunk : ContentChunk
    {
        public KeyChunk(TextLine line, TextFormatting format, SpeechStyle style)
            : base(line, format, style)
        {
        }

        public static string EncodeMarkup()
        {
            return "{:keyboardKey}";
        }

        public override ContentChunk DeepCopyOf()
        {
            return new KeyChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            // The format tag is built against prevFormat, the chunk before it. pos1 and pos2 are
            // not read, since the key is written as one tag.
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup();
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }
}
