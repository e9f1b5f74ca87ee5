/*
 * Three ways an object name can fail: blank, invalid or duplicate.
 */
namespace PelteMex.Rubicon.Design
{
    public enum ObjectNameErrorType
    {
        Blank,
        Invalid,
        Duplicate
    }
}
