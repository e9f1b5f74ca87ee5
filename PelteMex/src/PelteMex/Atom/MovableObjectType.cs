/*
 * Whether a dragged object is moved, copied or neither.
 */
namespace PelteMex.Atom;

public enum MovableObjectType
{
    None,
    Move,
    Copy
}
