/*
 * Parts of a resize frame: the eight handles around its edge, plus Intermediate.
 */
namespace PelteMex.Atom;

public enum ResizeFramePartType
{
    UpperLeft,
    UpperMiddle,
    UpperRight,
    MiddleLeft,
    MiddleRight,
    LowerLeft,
    LowerMiddle,
    LowerRight,
    Intermediate

}
