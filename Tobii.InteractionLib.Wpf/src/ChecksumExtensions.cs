/*
 * Folds a rectangle's X, Y, Width and Height hashes into one int, seeding with 23 * 17 and
 * multiplying by 23 between fields.
 */
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    internal static class ChecksumExtensions
    {
        internal static int GetChecksum(this Rectangle rect)
        {
            return ((((23 * 17 + rect.X.GetHashCode()) * 23) +
                rect.Y.GetHashCode()) * 23 +
                rect.Width.GetHashCode()) * 23 +
                rect.Height.GetHashCode();
        }
    }

}
