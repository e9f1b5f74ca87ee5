/*
 * Scope of text an operation covers: all, the selection, or a word, sentence or paragraph.
 */
namespace PelteMex.AseAtom
{
    public enum ContentType
    {
        All,
        Selection,
        Word,
        Sentence,
        Paragraph
    }
}
