/*
 * Where a multiple-choice question sits relative to its answers.
 */
namespace PelteMex.Atom;

public enum MultipleChoiceLayout
{
    QuestionLeftOfAnswers,
    QuestionRightOfAnswers,
    QuestionAboveAnswers,
    QuestionBelowAnswers
}
