namespace PelteMex.Atom
{
    /// <summary>
    /// A caret place kept for undo as a paragraph and a character offset in it, which stays
    /// meaningful when the lines are rewrapped.
    /// </summary>
    public class MWUndoPosition
    {
        public int ParaIdx;
        public int Offset;

        public MWUndoPosition(TextPosition pos)
        {
            Paragraph para;
            pos.Content.PositionToParaOffset(pos, out para, out Offset);
            ParaIdx = pos.ParaIdx;
        }

        public TextPosition TextPositionOf(MessageWindow window)
        {
            TextContent content = window.TextContent;
            Paragraph para = content.NthParagraph(ParaIdx);
            return para == null ? content.EndPositionOf() : TextContent.ParaOffsetToPosition(para, Offset) ?? para.EndPositionOf();
        }
    }
}
