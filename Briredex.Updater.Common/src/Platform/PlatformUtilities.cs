/*
 * Hides operating-system differences in the updater's file handling: it finds a machine-wide
 * shared data folder, creates files and directories there, and grants access. On Windows, access
 * is granted through access rules for the local Users group; on macOS and Linux it is set as Unix
 * mode bits through Mono.Unix. Each public permission method picks the platform branch and hands
 * off to a private helper. That helper checks the platform again, requires the target to exist,
 * and reports access-control failures as false. The symbolic-link helpers, used by ZipUtils, read,
 * create, copy and delete links on macOS and Linux, and ReplaceBasePath re-roots a link target
 * when a link is copied to a new tree.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Mono.Unix;
using Mono.Unix.Native;

namespace Briredex.Updater.Common.Platform
{
    public static class PlatformUtilities
    {
        /// <summary>
        /// Groups macOS and Linux so that every Unix branch below, including GetOSSharedDataPath,
        /// takes the same path on both systems.
        /// </summary>
        private static bool IsMacOSOrLinux => RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

        /// <summary>
        /// Create Shared File on Windows OS or MACOS
        /// </summary>
        public static FileInfo CreateSharedDataFile(string filePath, IFileSystem fileSystem,
            FileMode fileMode= FileMode.OpenOrCreate)
        {
            // Only null or empty names are rejected; the name is combined under the shared data
            // folder, and Path.Combine returns a rooted filePath unchanged rather than placing it
            // under that folder.
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath cannot be null or empty, it must be a valid file name.");

            // The path comes from the injected IFileSystem, but the existence check and permission
            // change use a real FileInfo, so both must refer to the same disk.
            var fi = new FileInfo(fileSystem.Path.Combine(GetOSSharedDataPath(), filePath));
            // An existing file is returned as it is, and its permissions are left untouched.
            if (!fi.Exists)
            {
                // With the default OpenOrCreate mode this creates an empty file, and the handle is
                // closed at once; passing FileMode.Open would throw here because the file is known
                // not to exist.
                fileSystem.File.Open(fi.FullName,fileMode, FileAccess.Read, FileShare.ReadWrite).Close();
                // FileInfo caches its state, so without Refresh, Exists would still be false and
                // the permission helper would throw FileNotFoundException before its try block.
                fi.Refresh();
                // The boolean result is not checked, so the created file is returned even if the
                // permission change failed.
                SetSharedFilePermissions(fi);
            }

            return fi;
        }

        /// <summary>
        /// Create Shared Directory on Windows OS or MACOS
        /// </summary>
        public static DirectoryInfo CreateSharedDataDirectory(string directoryPath, IFileSystem fileSystem)
        {
            // Unlike CreateSharedDataFile, a null or empty directoryPath is not rejected and
            // simply resolves to the shared folder itself.
            var di = new DirectoryInfo(fileSystem.Path.Combine(GetOSSharedDataPath(), directoryPath));

            // Permissions are applied only to a directory created by this call; an existing
            // directory is returned unchanged.
            if (!di.Exists)
            {
                // Create also makes any missing parent directories, but only the final directory
                // receives the shared permissions.
                di.Create();
                SetSharedDirectoryPermissions(di);
            }

            return di;
        }

        /// <summary>
        /// Get Shared Data Directory Path On Windows OS or MACOS
        /// </summary>
        public static string GetOSSharedDataPath()
        {
            // macOS and Linux both return the fixed /Users/Shared folder, Windows returns the
            // all-users application data folder, and any other platform throws.
            if (IsMacOSOrLinux)
                return "/Users/Shared";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            else
                throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Get Current User Directory On Windows OS or MACOS
        /// </summary>
        public static string GetCurrentUserDirectory()
        {
            // This is the profile folder of the user running the process, which is not the same as
            // the shared data folder above.
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        /// Set Permissions on Single File Specific to Operating System
        /// </summary>
        public static bool SetReadAndExecuteFilePermissions(FileInfo fileInfo)
        {
            // On Unix this gives the owner full access and gives group and others read and
            // execute; on Windows it adds a ReadAndExecute allow rule for Users.
            if (IsMacOSOrLinux)
                return SetOSXOwnerPermissions(fileInfo);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetWindowsOwnerPermissions(fileInfo);
            
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Set Permissions on Single Directory Specific to Operating System
        /// </summary>
        public static bool SetReadAndExecuteDirectoryPermissions(DirectoryInfo directoryInfo)
        {
            // Same split as the file version; for directories the execute right is what lets other
            // users enter and list the folder.
            if (IsMacOSOrLinux)
                return SetOSXRXPermissions(directoryInfo);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetWindowsRXPermissions(directoryInfo);
            
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Set Owner Permissions on Windows OS file
        /// </summary>
        private static bool SetWindowsOwnerPermissions(FileInfo fi)
        {
            // Each private helper repeats the platform check, so a direct call on the wrong system
            // fails with PlatformNotSupportedException instead of failing inside the
            // access-control API.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of windows runtime, use the public staticSetSharedFilePermission to create a shared user file");
            // A missing file throws before the try block, so it reaches the caller as an
            // exception, while access-control errors come back as false.
            if (!fi.Exists)
                throw new FileNotFoundException();

            try
            {
                // AddAccessRule merges this allow rule into the file's existing access list, so
                // earlier rules stay in force; SetAccessControl then writes the merged list back.
                FileSystemAccessRule fsAccessRule =  new FileSystemAccessRule("Users",
                    FileSystemRights.ReadAndExecute, AccessControlType.Allow);
                var fileSecurity = fi.GetAccessControl();
                fileSecurity.AddAccessRule(fsAccessRule);
                fi.SetAccessControl(fileSecurity);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Owner Permissions on MACOS file
        /// </summary>
        private static bool SetOSXOwnerPermissions(FileInfo fi)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException(
                    @"Calling Private OSX function outside of OSX runtime, use the public staticSetSharedDirectoryPermission to create a shared user directory");
            if (!fi.Exists)
                throw new FileNotFoundException();

            try
            {
                UnixFileInfo uf = new UnixFileInfo(fi.FullName);
                // Setting this property applies the mode to the file on disk: owner read, write
                // and execute plus read and execute for group and others, which is mode 0755 (0700
                // + 050 + 005).
                uf.FileAccessPermissions = FileAccessPermissions.UserReadWriteExecute
                                           | FileAccessPermissions.GroupRead 
                                           | FileAccessPermissions.GroupExecute
                                           | FileAccessPermissions.OtherRead
                                           | FileAccessPermissions.OtherExecute;
                // Reaching this line means the mode change did not throw; any error from Mono.Unix
                // is caught below and reported as false.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Owner Permissions on Windows OS file
        /// </summary>
        private static bool SetWindowsRXPermissions(DirectoryInfo di)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of windows runtime, use the public staticSetSharedFilePermission to create a shared user file");
            // A missing directory is reported here as FileNotFoundException, whereas the
            // shared-permission directory helper throws DirectoryNotFoundException.
            if (!di.Exists)
                throw new FileNotFoundException();

            try
            {
                // This is the same ReadAndExecute rule as for files, merged into the directory's
                // existing access list rather than replacing it.
                FileSystemAccessRule fsAccessRule =  new FileSystemAccessRule("Users",
                    FileSystemRights.ReadAndExecute, AccessControlType.Allow);

                var directorySecurity = di.GetAccessControl();
                directorySecurity.AddAccessRule(fsAccessRule);
                di.SetAccessControl(directorySecurity);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Owner Permissions on MACOS file
        /// </summary>
        private static bool SetOSXRXPermissions(DirectoryInfo di)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException(
                    @"Calling Private OSX function outside of OSX runtime, use the public staticSetSharedDirectoryPermission to create a shared user directory");
            if (!di.Exists)
                throw new FileNotFoundException();

            try
            {
                // The directory gets the same 0755 mode as the file version; for a directory, the
                // execute bits let group and others traverse it.
                UnixDirectoryInfo uf = new UnixDirectoryInfo(di.FullName);
                uf.FileAccessPermissions = FileAccessPermissions.UserReadWriteExecute
                                           | FileAccessPermissions.GroupRead 
                                           | FileAccessPermissions.GroupExecute
                                           | FileAccessPermissions.OtherRead
                                           | FileAccessPermissions.OtherExecute;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Permissions on Single File Specific to Operating System
        /// </summary>
        public static bool SetSharedFilePermissions(FileInfo fileInfo)
        {
            // Shared permissions are broader than read-and-execute: Unix grants read, write and
            // execute to owner, group and others, and Windows grants FullControl to Users.
            if (IsMacOSOrLinux)
                return SetOSXSharedPermissions(fileInfo);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetWindowsSharedPermissions(fileInfo);
            
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Set Permissions on Single Directory Specific to Operating System
        /// </summary>
        public static bool SetSharedDirectoryPermissions(DirectoryInfo directoryInfo)
        {
            // Only the directory itself is changed; files and subfolders inside it keep their own
            // permissions.
            if (IsMacOSOrLinux)
                return SetOSXSharedPermissions(directoryInfo);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return SetWindowsSharedPermissions(directoryInfo);
            
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Set Shared Permissions on Windows OS file
        /// </summary>
        private static bool SetWindowsSharedPermissions(FileInfo fi)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of windows runtime, use the public staticSetSharedFilePermission to create a shared user file");
            if (!fi.Exists)
                throw new FileNotFoundException();

            try
            {
                // FullControl lets members of Users read, change, delete and re-permission the
                // file, not only open it.
                FileSystemAccessRule fsAccessRule =  new FileSystemAccessRule("Users",
                    FileSystemRights.FullControl, AccessControlType.Allow);
                var fileSecurity = fi.GetAccessControl();
                fileSecurity.AddAccessRule(fsAccessRule);
                fi.SetAccessControl(fileSecurity);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Shared Permissions on MACOS file
        /// </summary>
        private static bool SetOSXSharedPermissions(FileInfo fi)
        {
            // Non-Unix platforms never reach this helper through SetSharedFilePermissions, but a
            // direct call on them still throws.
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of windows runtime, use the public staticSetSharedDirectoryPermission to create a shared user directory");
            if (!fi.Exists)
                throw new FileNotFoundException();

            try
            {
                UnixFileInfo uf = new UnixFileInfo(fi.FullName);
                // The result is mode 0777 (0700 + 070 + 007): owner, group and others each get
                // read, write and execute.
                uf.FileAccessPermissions = FileAccessPermissions.UserReadWriteExecute
                                           | FileAccessPermissions.GroupRead | FileAccessPermissions.GroupWrite
                                           | FileAccessPermissions.GroupExecute
                                           | FileAccessPermissions.OtherRead | FileAccessPermissions.OtherWrite
                                           | FileAccessPermissions.OtherExecute ;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Shared Permissions on Windows OS file
        /// </summary>
        private static bool SetWindowsSharedPermissions(DirectoryInfo di)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of OSX runtime, use the public staticSetSharedDirectoryPermission to create a shared user directory");
            // A missing directory throws outside the try block, so only access-control failures
            // are turned into false.
            if (!di.Exists)
                throw new DirectoryNotFoundException();

            try
            {
                // Users gets FullControl on the directory itself; whether items created inside it
                // take on this rule depends on the directory's inheritance settings.
                FileSystemAccessRule fsAccessRule =  new FileSystemAccessRule("Users",
                    FileSystemRights.FullControl, AccessControlType.Allow);

                var directorySecurity = di.GetAccessControl();
                directorySecurity.AddAccessRule(fsAccessRule);
                di.SetAccessControl(directorySecurity);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set Shared Permissions on MACOS file
        /// </summary>
        private static bool SetOSXSharedPermissions(DirectoryInfo di)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException(
                    @"Calling Private Windows function outside of OSX runtime, use the public staticSetSharedDirectoryPermission to create a shared user directory");
            if (!di.Exists)
                throw new DirectoryNotFoundException();

            try
            {
                UnixDirectoryInfo uf = new UnixDirectoryInfo(di.FullName);
                // This is also 0777, so any local user may create, rename or delete entries inside
                // the directory.
                uf.FileAccessPermissions = FileAccessPermissions.UserReadWriteExecute
                                           | FileAccessPermissions.GroupRead | FileAccessPermissions.GroupWrite
                                           | FileAccessPermissions.GroupExecute
                                           | FileAccessPermissions.OtherRead | FileAccessPermissions.OtherWrite
                                           | FileAccessPermissions.OtherExecute ;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replace base file path (used in path swap from bundle to application location)
        /// </summary>
        public static string ReplaceBasePath(string sourcePath, string sourceBasePath, string destinationBasePath)
        {
            // A null or empty source path or source base returns sourcePath unchanged, so callers
            // can pass a missing link target straight through.
            if(string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(sourceBasePath))
                return sourcePath;
            
            // trim trailing base path character to ensure the base path replaces only its section directly
            var basePath = TerminatePath(sourceBasePath);
            // For example, sourcePath /a/bundle/lib/x with base /a/bundle/ and destination
            // /opt/app/ trims both bases and gives /opt/app/lib/x. Replace swaps every occurrence
            // of the base, not only a leading one.
            return sourcePath.Replace(basePath,TerminatePath(destinationBasePath));
        }

        private static string TerminatePath(string path)
        {
            // On Windows, backslashes are trimmed first and then slashes; elsewhere only slashes
            // are trimmed, because a backslash is an ordinary file-name character on Unix.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return path?.TrimEnd('\\').TrimEnd('/');
            return path?.TrimEnd('/');
        }

        /// <summary>
        /// Test if File is a Symbolic Link
        /// </summary>
        /// <remarks>
        /// Check against Symlinks always returns false on Windows as symlinks
        /// are not supported on Windows
        /// </remarks>
        public static bool IsSymbolicLink(string symbolicLinkPath)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return false;      // There are no Symlinks on Windows

            try
            {
                // Check First if it's a Reparse Point via File.GetAttributes as the
                // 'genuine' check (taken from mono implementation.
                FileAttributes attributes = File.GetAttributes(symbolicLinkPath);
                // .NET reports symbolic links with the ReparsePoint attribute on Unix, so plain
                // files and directories return false here before the Mono check runs.
                if((attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                    return false;

                /// Use mono check for Symbolic Links and ensure
                /// a valid contents path
                var sl = new UnixSymbolicLinkInfo(symbolicLinkPath);
                // The path also counts as a link only if Mono confirms it and it has non-empty
                // target text.
                if (sl.Exists && !string.IsNullOrEmpty(sl.ContentsPath))
                    return true;
                return false;
            }
            catch
            {
                // A missing path makes GetAttributes throw, so a path that does not exist is
                // reported as not a link rather than as an error.
                return false;
            }
        }

        /// <summary>
        /// Get Content Target (Reflects the files the symbolic link is pointing to)
        /// </summary>
        public static string GetSymbolicLinkTarget(string symbolicLinkPath)
        {
            // Unlike IsSymbolicLink, which returns false on Windows, this method throws on any
            // platform other than macOS or Linux.
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException("Symbolic Link Operations Supported on MACOS Only");
            try
            {
                var sl = new UnixSymbolicLinkInfo(symbolicLinkPath);
                if (!sl.Exists)
                    return null;
                // ContentsPath is the link's stored target text, which may be relative to the
                // link's folder; a missing link or any read error gives null.
                return sl.ContentsPath;
            }
            catch
            {
                return null;
            }
        }
        
        /// <summary>
        /// Copy Symbolic Link file from Source to Destination with updated Core Base Paths
        /// </summary>
        public static void CopySymbolicLink(string symbolicLinkSourcePath, string symbolicLinkDestinationPath, string sourceBasePath, string destinationBasePath)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException("Symbolic Link Operations Supported on MACOS Only");
            var slSource = new UnixSymbolicLinkInfo(symbolicLinkSourcePath);
            // The source must be an existing entry; a missing source stops the copy with
            // FileLoadException before anything at the destination is touched.
            if(!slSource.Exists)
                throw new FileLoadException("File is not a symbolic link");
            
            // Any existing entry at the destination is removed first, because creating a link
            // fails when the path is already taken.
            var slTarget = new UnixSymbolicLinkInfo(symbolicLinkDestinationPath);
            // override symlink at destination
            if(slTarget.Exists) slTarget.Delete();
            
            // An absolute target inside the source tree is re-rooted into the destination tree; a
            // relative target is kept unless it happens to contain the source base text.
            slTarget.CreateSymbolicLinkTo(ReplaceBasePath(slSource.ContentsPath,sourceBasePath,destinationBasePath));
        }

        /// <summary>
        /// Delete Symbolic Link At File Path
        /// </summary>
        public static void DeleteSymbolicLink(string symbolicLinkPath)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException("Symbolic Link Operations Supported on MACOS Only");
            var sl = new UnixSymbolicLinkInfo(symbolicLinkPath);
            // A missing link is simply ignored, so repeated deletes do not fail.
            if (sl.Exists) sl.Delete();
        }
        
        /// <summary>
        /// Create Symbolic Link At File Path
        /// </summary>
        public static void CreateSymbolicLink(string symbolicLinkPath,string symbolicLinkTargetPath)
        {
            if (!IsMacOSOrLinux)
                throw new PlatformNotSupportedException("Symbolic Link Operations Supported on MACOS Only");
            var sl = new UnixSymbolicLinkInfo(symbolicLinkPath);
            // An existing entry at the path is removed so the new link replaces it; the target
            // text is stored exactly as given and does not need to exist.
            if(sl.Exists) sl.Delete();
            sl.CreateSymbolicLinkTo(symbolicLinkTargetPath);
        }
    }
}
