namespace PelteMex.Atom
{
    /// <summary>
    /// A run of selected text (a word or the characters between words) with its format.
    /// </summary>
    public class TextFormatPair
    {
        public string Text;
        public TextFormatting Format;
        public bool IsWord;
        public bool HasPunc;

        public TextFormatPair(string text, TextFormatting format, bool isWord, bool hasPunc)
        {
            Text = text;
            Format = format;
            IsWord = isWord;
            HasPunc = hasPunc;
        }
    }
}
