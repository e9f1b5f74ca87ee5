namespace PelteMex.Atom
{
    /// <summary>
    /// The characters of a text chunk.
    /// </summary>
    public class UnicodeText
    {
        public string Text;

        public UnicodeText(string text)
        {
            Text = text ?? "";
        }

        public int Length => Text.Length;

        public override string ToString() => Text;
    }
}
