/*
 * Three snap choices, TopRight 0, BottomLeft 1 and Nearest 2, in declared order.
 */
namespace PelteMex.Rubicon.Design
{
    public enum DesignSnapType
    {
        TopRight,
        BottomLeft,
        Nearest
    }
}
