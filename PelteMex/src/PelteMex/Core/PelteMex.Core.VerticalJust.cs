/*
 * Vertical justification values; Middle is an alias equal to Center (1).
 */
namespace PelteMex.Core;

public enum VerticalJust
{
    Top,
    Center,
    Bottom,
    None,
    Middle = Center
}
