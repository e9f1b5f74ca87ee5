/*
 * Twelve named speech effects, valued zero through eleven in declaration order.
 */
namespace PelteMex.Core;

public enum SpeechEffect
{
    Cough,
    Cry,
    Eh,
    Kiss,
    Laugh,
    Mmm,
    Oh,
    Sniff,
    Swallow,
    Throat,
    Whistle,
    Yawn
}
