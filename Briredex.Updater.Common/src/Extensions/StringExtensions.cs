/*
 * Two case-insensitive path comparisons: PathEquals resolves both paths to absolute form first,
 * while DirectoryEquals compares the segments exactly as written, without resolving.
 */
using System;
using System.IO;

namespace Briredex.Updater.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool PathEquals(this string path, string other)
        {
            // Null, empty or blank input on either side is never equal, even when both sides are
            // blank.
            if(string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(other))
            {
                return false;
            }
            // Trailing slashes are trimmed so "C:\data\" matches "C:\data"; GetFullPath then
            // resolves ".." and relative paths against the current directory, so "a/../b" equals
            // "b".
            var pathLower = Path.GetFullPath(path.Trim().TrimEnd('\\').TrimEnd('/'));
            var otherLower = Path.GetFullPath(other.Trim().TrimEnd('\\').TrimEnd('/'));
            return String.Equals(pathLower, otherLower, StringComparison.OrdinalIgnoreCase);
        }

        public static bool DirectoryEquals(this string directory, string otherDirectory)
        {
            if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(otherDirectory))
            {
                return false;
            }
            // On Windows '/' becomes '\' before the split, while on Unix both chars are '/'; empty
            // entries are dropped, so "a//b/" gives [a, b], and "." or ".." stay as plain
            // segments.
            var parts1 = directory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
            var parts2 = otherDirectory.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);            
            // A different segment count fails at once; otherwise the segments are compared in
            // pairs, ignoring case.
            if (parts1.Length != parts2.Length)
            {
                return false;
            }

            for (int i = 0; i < parts1.Length; i++)
            {
                if(!string.Equals(parts1[i], parts2[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
