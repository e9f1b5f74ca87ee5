/*
 * Picks the newest service base plugin from a folder whose subfolders are named by version, and
 * loads it through a ServiceBaseLoadContext. Folders are parsed into Version values and tried in
 * descending order. The first one that yields an instance wins, and when asked, every other
 * version folder is then deleted. Only one load context is held at a time in shared static state,
 * so loading a new plugin first unloads the one loaded before it.
 */
using Briredex.Updater.ServiceBase;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Briredex.Updater.ServiceLoader
{
    public static class ServiceBaseLoader
    {
        private static ServiceBaseLoadContext _serviceBaseLoadContext;
        public static ILogger Logger { get; set; }

        /// <summary>
        /// A folder is skipped when its file is missing or its load throws. For example, with
        /// folders 1.2, 1.10 and beta, beta is dropped and 1.10 is tried before 1.2. Null is
        /// returned if no folder works.
        /// </summary>
        public static IServiceBase LoadLatestServiceBase(string serviceBasePath, string assemblyName, bool doCleanup = false)
        {
            var serviceBaseDirectory = new DirectoryInfo(serviceBasePath);
            var serviceBaseFolders = GetVersionsInDirectory(serviceBaseDirectory);
            foreach (var serviceBaseFolder in serviceBaseFolders)
            {
                var serviceBase = LoadServiceBase(serviceBaseFolder.Value, assemblyName);
                if (serviceBase != null)
                {
                    if (doCleanup)
                        CleanupServiceUpdates(serviceBasePath, serviceBaseFolder.Key.ToString());

                    return serviceBase;
                }
            }
            return null;
        }

        public static IServiceBase LoadServiceBase(string serviceBasePath, string assemblyName)
        {
            return LoadServiceBase(new DirectoryInfo(serviceBasePath), assemblyName);
        }

        /// <summary>
        /// Version compares its parts as numbers, so 1.10 sorts above 1.9. The sort is deferred, so
        /// the folder is read when the result is enumerated.
        /// </summary>
        public static IOrderedEnumerable<KeyValuePair<System.Version, DirectoryInfo>> GetVersionsInDirectory(DirectoryInfo serviceBaseDirectory)
        {
            var serviceBaseFolders = new List<KeyValuePair<System.Version, DirectoryInfo>>();
            foreach (var serviceBaseFolder in serviceBaseDirectory.EnumerateDirectories())
            {
                var version = GetVersionFromFolder(serviceBaseFolder);
                if (version == null)
                    continue;

                serviceBaseFolders.Add(new KeyValuePair<Version, DirectoryInfo>(version, serviceBaseFolder));
            }

            //Sort here
            return serviceBaseFolders.OrderByDescending(kvp => kvp.Key);
        }

        /// <summary>
        /// Folders are matched by exact version string, so a folder named 1.2 does not match an
        /// executing version of 1.2.0.0. A folder that cannot be deleted is left in place without
        /// any error.
        /// </summary>
        private static void CleanupServiceUpdates(string serviceBasePath, string loadedVersion)
        {
            var serviceBaseDirectory = new DirectoryInfo(serviceBasePath);
            var executingVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var serviceBaseFolders = GetVersionsInDirectory(serviceBaseDirectory);
            foreach (var serviceBaseFolder in serviceBaseFolders)
            {
                if (serviceBaseFolder.Key.ToString() == loadedVersion
                 || serviceBaseFolder.Key.ToString() == executingVersion.ToString())
                    continue;

                var serviceBaseFolderInfo = serviceBaseFolder.Value;
                try
                {
                    serviceBaseFolderInfo.Delete(true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Exceptions are logged and turned into null, so LoadLatestServiceBase moves on to the
        /// next older version.
        /// </summary>
        private static IServiceBase LoadServiceBase(DirectoryInfo baseDirectory, string assemblyName)
        {
            try
            {
                var assemblyPath = Path.Combine(baseDirectory.FullName, assemblyName);
                // On macOS, an application bundle layout is used when the folder contains
                // Contents/MacOS.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && Directory.Exists(Path.Combine(baseDirectory.FullName, "Contents", "MacOS")))
                {
                    //Mac is likely to have a different path
                    assemblyPath = Path.Combine(baseDirectory.FullName, "Contents", "MacOS", assemblyName);
                }

                if (!File.Exists(assemblyPath))
                    return null;

                try
                {
                    // The previous context is released before it is replaced. Any failure to
                    // unload it is ignored, so the new load still goes ahead.
                    _serviceBaseLoadContext?.Unload();
                }
                catch { }

                _serviceBaseLoadContext = new ServiceBaseLoadContext(assemblyPath);
                return _serviceBaseLoadContext.LoadServiceBase();
            }
            catch(Exception error)
            {
                Logger?.LogError($"Error Loading Service Base Plugin: {baseDirectory} {assemblyName}\r\n\r\n{error}"); ;
            }
            return null;
        }

        /// <summary>
        /// Folder names that Version cannot parse produce a warning and null, and the caller then
        /// skips that folder.
        /// </summary>
        private static Version GetVersionFromFolder(DirectoryInfo versionFolder)
        {
            try 
            {
                return new Version(versionFolder.Name);
            }
            catch 
            { 
                Logger?.LogWarning("Malformed Version Folder Found in Versioned Plugin Directory");
            }
            return null;
        }
    }
}
