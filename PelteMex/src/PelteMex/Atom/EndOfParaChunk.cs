namespace PelteMex.Atom
{
    /// <summary>
    /// The last chunk of every paragraph: the caret position after its text. It keeps the format
    /// and speech style that typing at the end of the paragraph takes.
    /// </summary>
    public class EndOfParaChunk : ContentChunk
    {
        public EndOfParaChunk(TextLine line, TextFormatting format, SpeechStyle style)
            : base(line, format, style)
        {
        }

        public override ContentChunk DeepCopyOf()
        {
            return new EndOfParaChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));
        }

        public override string CharacterAt(int idx)
        {
            return "\n";
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return "";
        }
    }
}
