/*
 * Holds the shared string used as the root identifier.
 */
namespace Tobii.InteractionLib.Wpf
{
    static class Literals
    {
        public static readonly string RootId = "root";
    }
}
