namespace PelteMex.Atom
{
    /// <summary>
    /// A script expression in the text, shown and spoken as its last value.
    /// </summary>
    public class CodeChunk : ContentChunk
    {
        public string Code { get; }

        /// <summary>
        /// The value from the last Evaluate, or null before it.
        /// </summary>
        public string Value { get; set; }

        public CodeChunk(TextLine line, TextFormatting format, SpeechStyle style, string code)
            : base(line, format, style)
        {
            Code = code;
        }

        public static string EncodeMarkup(string code)
        {
            return "{:code='" + TextContent.EmbeddableLabel(code) + "'}";
        }

        public override ContentChunk DeepCopyOf()
        {
            return new CodeChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), Code) { Value = Value };
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            return (includeFormatting ? _format.GetMarkup(prevFormat) : "") + EncodeMarkup(Code);
        }

        public override string GetText(int pos1, int pos2)
        {
            return Value ?? "";
        }

        public override bool CanEvaluate()
        {
            return true;
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }
}
