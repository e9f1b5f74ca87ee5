/*
 * File-system cleanup helpers that report success as a bool instead of throwing for common I/O
 * failures.
 */
using System;
using System.IO;
using System.Security;

namespace Rubicon.Tts
{
    public static class FileSystemHelpers
    {
        /// <summary>
        /// A file that does not exist counts as deleted and returns true. The listed exceptions
        /// give false; any other exception still propagates.
        /// </summary>
        public static bool DeleteFile(string fileLocation)
        {
            if (!File.Exists(fileLocation))
            {
                return true;
            }

            try
            {
                File.Delete(fileLocation);
            }
            catch (ArgumentException) { return false; }
            catch (DirectoryNotFoundException) { return false; }
            catch (IOException) { return false; }
            catch (NotSupportedException) { return false; }
            catch (UnauthorizedAccessException) { return false; }

            return true;
        }

        //recursively walk up and delete any directories in path that are empty.
        public static bool DeleteEmptyDirectoryTree(string directoryPath, string rootPath)
        {
            // Trailing separators are trimmed so that "/data/" and "/data" compare equal in the
            // root check below.
            char[] trim = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

            directoryPath = directoryPath.TrimEnd(trim);
            rootPath = rootPath.TrimEnd(trim);

            if(!Directory.Exists(directoryPath))
            {
                return false;
            }

            // The walk stops with true at the root, so the root itself is never deleted; the match
            // ignores case.
            if(directoryPath.Equals(rootPath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Only files are checked here; a folder holding just subfolders reaches
            // Directory.Delete, which is not recursive and then fails with IOException, giving
            // false.
            if(Directory.GetFiles(directoryPath).Length > 0)
            {
                return false;
            }
            
            try
            {
                Directory.Delete(directoryPath);
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (ArgumentException) { return false; }
        
            // Climbs one level per call; with root "/data" and path "/data/voices/x", it deletes
            // x, then voices if now empty, then stops at "/data" with true. For the walk to end at
            // a root match, rootPath must be an ancestor of directoryPath.
            return DeleteEmptyDirectoryTree(Directory.GetParent(directoryPath).FullName, rootPath);
        }
    }
}
