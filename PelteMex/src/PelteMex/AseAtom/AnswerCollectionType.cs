/*
 * Which answers of a question a collection covers: all, selected or correct.
 */
namespace PelteMex.AseAtom
{
    public enum AnswerCollectionType
    {
        All,
        Selected,
        Correct
    }
}
