/*
 * Declares a callback signature taking an integer count and a message string.
 */
namespace PelteMex.Rubicon.Demo
{
    public delegate void EventTestDelegate(int count, string message);
}
