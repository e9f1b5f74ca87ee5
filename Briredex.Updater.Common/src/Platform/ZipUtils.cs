/*
 * Extracts and builds zip archives with SharpZipLib while carrying Unix symbolic links and
 * permissions across. ExtractZipFile walks the file entries and checks that each resolved path,
 * and each link target, stays inside the extraction folder. It then writes either a plain file,
 * given shared permissions through PlatformUtilities, or a symbolic link on macOS. CreateZipFile
 * stores files that are not inside linked folders, plus the linked folders themselves as link
 * entries, with the Unix mode in the external attributes and each link target stored as the
 * entry's content. Both methods report through an optional logger and progress callback, and they
 * signal failure through the success out parameter instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using ICSharpCode.SharpZipLib.Core;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Mono.Unix.Native;

namespace Briredex.Updater.Common.Platform
{
    public class ZipUtils
    {
        // Used for Determining Symbolic Link On Mac OS Platform
        const int SymbolicLinkAttrs = unchecked((int)0xA000_0000);
        /// <summary>
        /// Extract Zip file from a full file path to a full destination path, will overwrite existing files
        /// and present busy resources through success parameter set as false
        /// </summary>
        public static IEnumerable<string> ExtractZipFile(string zipFilePath,
            string extractPath, out bool success, ILogger logger = null, ZipProgressCallback progressCallback = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            logger?.LogInformation("unpacking archive "+ zipFilePath + " to "+extractPath);
            var ret = new List<string>();
            try
            {
                // numEntries counts only the file and link entries handled here, while zf.Count
                // includes every entry, directories too.
                long numEntries = 0;
                using (Stream fsInput = File.OpenRead(zipFilePath))
                {
                    using (ZipFile zf = new ZipFile(fsInput))
                    {
                        foreach (ZipEntry zipEntry in zf)
                        {
                            // Cancellation stops the loop but still reaches the completion
                            // callback and sets success to true, returning the files extracted so
                            // far.
                            if (cancellationToken.IsCancellationRequested)
                                break;
                            // No directory is created from a directory entry itself; folders come
                            // only from each file's own path below, so empty archived directories
                            // are not recreated.
                            if (!zipEntry.IsFile)
                            {
                                continue;           // Ignore directories
                            }
                            String entryFileName = zipEntry.Name;

                            // Apply path to entry on destination
                            var fullZipToPath = Path.Combine(extractPath, entryFileName);
                            // Entry names such as ../x, or absolute names, resolve outside
                            // extractPath; the IOException then aborts the whole extraction
                            // through the catch below.
                            if (!IsInsideDirectory(extractPath, fullZipToPath))
                                throw new IOException("Archive entry " + entryFileName + " resolves outside of " + extractPath);
                            var directoryName = Path.GetDirectoryName(fullZipToPath);
                            // CreateDirectory makes every missing level and does nothing when the
                            // folder already exists.
                            if (directoryName.Length > 0)
                                Directory.CreateDirectory(directoryName);

                            // check for symbolic link entry (Assume Mac OS Block)
                            if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && (zipEntry.ExternalFileAttributes & SymbolicLinkAttrs) == SymbolicLinkAttrs)
                            {
                                // The link text is read here only for the check, and
                                // CreateSymbolicLink reads the entry again; a relative target is
                                // resolved against the link's own folder, the way the system
                                // follows it.
                                string linkTarget;
                                using (StreamReader sr = new StreamReader(zf.GetInputStream(zipEntry)))
                                    linkTarget = sr.ReadToEnd();
                                if (!IsInsideDirectory(extractPath, Path.Combine(directoryName, linkTarget)))
                                    throw new IOException("Archive link " + entryFileName + " resolves outside of " + extractPath);
                                // Links are not added to the returned list and do not get shared
                                // permissions.
                                CreateSymbolicLink(zf,zipEntry,fullZipToPath);
                            }
                            else
                            {
                                ExtractZipEntry(zf, zipEntry, fullZipToPath);
                                // The permission result is not checked, so a failed permission
                                // change does not fail the extraction.
                                PlatformUtilities.SetSharedFilePermissions(new FileInfo(fullZipToPath));
                                ret.Add(fullZipToPath); // only add actual file entries, not path entries
                            }

                            numEntries++;
                            progressCallback?.Invoke(numEntries,zf.Count,false,false);
                        }
                        logger?.LogInformation("Completed unpacking archive "+ zipFilePath );
                        progressCallback?.Invoke(numEntries,zf.Count,true,false);
                        success = true;
                    }
                }
            }
            catch (Exception exp)
            {
                logger?.LogInformation(string.Format("Error unpacking archive {0}: Exception {1}", zipFilePath, exp));
                // On failure the list is emptied, but files already written stay on disk.
                ret.Clear();
                progressCallback?.Invoke(-1,-1,true,true);
                success = false;
            }

            return ret;
        }

        private static bool IsInsideDirectory(string basePath, string path)
        {
            // For example, base /tmp/out becomes /tmp/out/, so /tmp/outside/x fails the ordinal
            // prefix test while /tmp/out/a/x passes. GetFullPath also collapses .. segments first,
            // and an empty base means the current directory.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
        }

        private static void ExtractZipEntry(ZipFile zf, ZipEntry zipEntry, string fullZipToPath)
        {
            byte[] buffer = new byte[4096];     // 4K is optimum
            // File.Create truncates any existing file, so extracted entries overwrite what is
            // already on disk.
            using (Stream zipStream = zf.GetInputStream(zipEntry))
            {
                // Unzip file in buffered chunks
                using (Stream streamWriter = File.Create(fullZipToPath))
                {
                    StreamUtils.Copy(zipStream, streamWriter, buffer);
                }
            }
        }

        private static void CreateSymbolicLink(ZipFile zf, ZipEntry zipEntry, string fullZipToPath)
        {
            using (Stream zipStream = zf.GetInputStream(zipEntry))
            {
                using (StreamReader sr = new StreamReader(zipStream))
                {
                    // The whole entry content is used as the link target text, which is the
                    // reverse of SymlinkDataSource; an existing path at the destination is
                    // replaced.
                    PlatformUtilities.CreateSymbolicLink(fullZipToPath, sr.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Supplies a link's target text as the entry content when packing, so that extraction can
        /// read it back as the link target.
        /// </summary>
        class SymlinkDataSource : IStaticDataSource
        {
            public string LinkLocation { get; set; }

            public SymlinkDataSource(string linkLocation)
            {
                LinkLocation = linkLocation;
            }
            public Stream GetSource()
            {
                var ms = new MemoryStream();
                // The writer is flushed but not disposed, because disposing it would close the
                // MemoryStream that SharpZipLib reads; the stream is then rewound to its start.
                var sw = new StreamWriter(ms);
                sw.Write(LinkLocation);
                sw.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                return ms;
            }
        }

        /// <summary>
        /// Creates a Zip archive from given directory path, will overwrite existing files
        /// </summary>
        public static void CreateZipFile(string zipInputPath, string zipOutputPath,out bool success, ILogger logger = null, ZipProgressCallback progressCallback = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            logger?.LogInformation("Creating archive "+ zipOutputPath + " from "+ zipInputPath);
            try
            {
                var di = new DirectoryInfo(zipInputPath);
                // Files that are links themselves, or that sit under a linked folder below
                // zipInputPath, are left out, so the contents of a linked folder are not copied
                // into the archive.
                var files = di.GetFiles("*",SearchOption.AllDirectories)
                              .Where(file => !FileInSymlinkDirectory(zipInputPath,file.DirectoryName)).ToArray();
                // Linked folders are found separately and stored as link entries in the second
                // loop.
                var links = di.GetDirectories("*", SearchOption.AllDirectories)
                              .Where(file => PlatformUtilities.IsSymbolicLink(file.FullName)).ToArray();

                if(files==null)
                    throw new Exception("No Files Added To Zip Archive, "+zipInputPath+" is empty or does not exist");

                long numEntries = 0;
                // Cancellation can leave numEntries below this total, yet the final callback still
                // reports the total as reached.
                long totalEntries = files.Length+links.Length;
                
                // File.Create truncates an existing archive; if anything fails later, the catch
                // deletes the partial output.
                using (Stream fsInput = File.Create(zipOutputPath))
                {
                    // Use SharpZip to create Zip File
                    // translate file paths in archive from Windows to Unix etc
                    using (ZipFile zf = new ZipFile(fsInput))
                    {
                        foreach (FileInfo fi in files)
                        {
                            if (cancellationToken.IsCancellationRequested)
                                break;
                
                            if(PlatformUtilities.IsSymbolicLink(fi.FullName))
                                CreateSymbolLinkEntry(zf,di,fi.FullName);
                            else
                                CreateZipEntry(zf, di, fi);

                            numEntries++;
                            progressCallback?.Invoke(numEntries,totalEntries,false,false);
                        }
                        // Linked folders are added after all files, and this loop does not check
                        // for cancellation.
                        foreach (var fi in links)
                        {
                            CreateSymbolLinkEntry(zf,di,fi.FullName);
                            numEntries++;
                            progressCallback?.Invoke(numEntries,totalEntries,false,false);
                        }

                        success = true;
                        logger?.LogInformation("Completed unpacking archive "+ zipOutputPath );
                        progressCallback?.Invoke(totalEntries,totalEntries,true,false);
                    }
                }
            }
            catch (Exception exp)
            {
                if (File.Exists(zipOutputPath))
                {
                    try
                    {
                        // Any error while deleting is swallowed, so the original exception is
                        // still logged and reported.
                        File.Delete(zipOutputPath);
                    }
                    catch
                    {
                    }
                }
                logger?.LogInformation(string.Format("Error packing archive {0}: Exception {1}", zipOutputPath, exp));
                progressCallback?.Invoke(-1,-1,true,true);
                success = false;
            }
        }

        private static void CreateZipEntry(ZipFile zf,DirectoryInfo inputDirectory, FileInfo sourceFile)
        {
            // Each entry has its own BeginUpdate and CommitUpdate pair, so it is written to the
            // stream before the next entry is added.
            zf.BeginUpdate();
            ZipEntry ze = new ZipEntry (CreateZipFileEntryName(inputDirectory.FullName,sourceFile.FullName));
            ze.HostSystem = GetHostSystem();

            if (ze.HostSystem == 3)        // Mac OS
            {
                FilePermissions fp = FilePermissions.S_IRWXU | FilePermissions.S_IRGRP | FilePermissions.S_IXGRP |
                                     FilePermissions.S_IROTH | FilePermissions.S_IXOTH;
                // The Unix mode goes in the high 16 bits of the external attributes, as zip
                // expects for Unix hosts; here that is 0755: owner full access, read and execute
                // for group and others.
                ze.ExternalFileAttributes = (int) fp << 16;
            }
            zf.Add(new StaticDiskDataSource(sourceFile.FullName),ze);
            zf.CommitUpdate();
        }

        private static void CreateSymbolLinkEntry(ZipFile zf,DirectoryInfo inputDirectory, string symLink)
        {
            zf.BeginUpdate();
            string contents = PlatformUtilities.GetSymbolicLinkTarget(symLink);
            // A target containing the input folder's full path is made relative to the archive
            // root: for example, /src/in/lib/a with input /src/in becomes /lib/a and then lib/a.
            // Other targets are stored as read.
            if (contents.Contains(inputDirectory.FullName))
                contents = PlatformUtilities.ReplaceBasePath(contents,inputDirectory.FullName,string.Empty).TrimStart('/');
            ZipEntry ze = new ZipEntry (CreateZipFileEntryName(inputDirectory.FullName,symLink));
            ze.HostSystem = GetHostSystem();

            if (ze.HostSystem == 3)        // Mac OS
            {
                // This is the same 0755 mode with S_IFLNK added, so the Unix type bits mark the
                // entry as a symbolic link.
                FilePermissions fp = FilePermissions.S_IFLNK | FilePermissions.S_IRWXU | FilePermissions.S_IRGRP | FilePermissions.S_IXGRP |
                                     FilePermissions.S_IROTH | FilePermissions.S_IXOTH;
                ze.ExternalFileAttributes = (int) fp << 16;
            }
            zf.Add(new SymlinkDataSource(contents),ze);
            zf.CommitUpdate();
        }

        private static int GetHostSystem()
        {
            // Host System Indicator. See ZipEntry:CompressionHelper 
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? 0 : 3;   // MSDOS vs Mac OS
        }

        private static bool FileInSymlinkDirectory(string parentDirectory,string fileName)
        {
            // The walk goes up from the file's folder, stopping at an exact string match with
            // parentDirectory or at the filesystem root, and returns true at the first link it
            // finds.
            if (PlatformUtilities.IsSymbolicLink(fileName))
                return true;
            var fileParent = Directory.GetParent(fileName);
            while (fileParent != null && fileParent.FullName!=parentDirectory)
            {
                if (PlatformUtilities.IsSymbolicLink(fileParent.FullName))
                    return true;
                fileParent = Directory.GetParent(fileParent.FullName);
            }
            return false;
        }


        private static string CreateZipFileEntryName(string zipInputPath, string fileName)
        {
            // For example, input /data/in with file /data/in/sub/a.txt gives /sub/a.txt and then
            // sub/a.txt. On Windows, backslashes become slashes first. Replace removes every
            // occurrence of the input path, not only the prefix.
            string entryName = fileName.Replace(zipInputPath, string.Empty);
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                entryName = entryName.Replace('\\', '/');
            return entryName.TrimStart('/');
        }

    }
}
