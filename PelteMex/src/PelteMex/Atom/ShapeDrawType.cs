/*
 * Kinds of drawn shape; Rectangle is an alias of Rect.
 */
namespace PelteMex.Atom;

public enum ShapeDrawType
{
    Arc,
    Atom,
    Bezier,
    Circle,
    Ellipse,
    Image,
    Line,
    Path,
    Rect,
    Rectangle = Rect,
    Text,
}
