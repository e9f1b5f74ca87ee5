/*
 * Four vertical alignment choices, valued zero through three in order.
 */
namespace PelteMex.Core;

public enum VerticalAlign
{
    Top,
    Center,
    Bottom,
    Stretch
}
