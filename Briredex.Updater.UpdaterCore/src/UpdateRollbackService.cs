/*
 * Moves an installation's files into a rollback directory and later either moves them back or
 * discards them. CreateRollbackForInstallation must run first; only its full success sets
 * _shouldCleanupInstallation, which makes UpdaterFailureRollBack empty the installation directory
 * before moving the saved files back and deleting the rollback directory. Archive and Cleanup are
 * the other ending: they zip or delete the rollback copy. Both move directions go through
 * MoveFiles, which relinks symlinked directories, moves each file through the lock-retry loop in
 * MoveFile and reports progress through an optional callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Extensions.Logging;
using Briredex.Updater.Common.Platform;

// ReSharper disable LocalizableElement
namespace Briredex.Updater.UpdaterCore
{
    // Move an existing installation to the Briredex Updater's rollback directory.
    // Allow an updater to restore the original installation, cleaning up the
    // update files, or can alternatively clean the rollback files.
    public class UpdateRollbackService
    {
        private readonly ILogger _logger;
        private readonly string _installationLocation;
        private readonly string _rollbackLocation;
        /// <summary>
        /// Set only after a rollback copy was fully made and cleared once the installation
        /// directory has been emptied; while false, a restore moves files back without deleting
        /// anything first.
        /// </summary>
        private bool _shouldCleanupInstallation;
        /// <summary>
        /// Per-file retry budget in milliseconds, spent in one-second waits by MoveFile; the
        /// constructor always replaces this initializer, and its own default is also 15000.
        /// </summary>
        private readonly int _retryTimeout = 15000;

        /// <summary>
        /// Only stores its arguments: neither directory is checked or created here, and logger may
        /// be null because every log call uses ?.
        /// </summary>
        public UpdateRollbackService(string installationLocation, string rollbackLocation, int retryTimeout = 15000,ILogger logger = null)
        {
            _logger = logger;
            _installationLocation = installationLocation;
            _rollbackLocation = rollbackLocation;
            _retryTimeout = retryTimeout;
        }

        // Moves all files in the installation directory into the rollback directory
        public void CreateRollbackForInstallation(UpdateRollbackProgressCallback progressStatusMessage=null, CancellationToken cancellationToken = default)
        {
            // Created up front so the rollback root exists even when the installation holds no
            // files to move.
            if (!Directory.Exists(_rollbackLocation))
            {
                Directory.CreateDirectory(_rollbackLocation);
            }

            try
            {
                MoveFiles(new DirectoryInfo(_installationLocation), new DirectoryInfo(_rollbackLocation), progressStatusMessage, cancellationToken);
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, is rethrown as
                // UpdateRollbackFailureException whose message embeds the original exception's
                // ToString text, stack trace included, with no inner exception; files moved before
                // the failure stay in the rollback directory.
                throw new UpdateRollbackFailureException(string.Format("Update Rollback Failed: {0}", e));
            }

            // Reached only when every file moved, so a partial move never arms the installation
            // cleanup.
            _shouldCleanupInstallation = true;
        }

        // Moves all files from the rollback directory into the installation directory
        public void UpdaterFailureRollBack(UpdateRollbackProgressCallback progressStatusMessage=null, CancellationToken cancellationToken = default)
        {
            try
            {
                if (_shouldCleanupInstallation)
                {
                    // Files that exist only in the update would survive the overwriting move back,
                    // so the installation directory is emptied first.
                    CleanupInstallationDirectory();
                    // Cleared before the move back, so if the restore fails partway and is called
                    // again, files already restored are not deleted.
                    _shouldCleanupInstallation = false;
                }

                MoveFiles(new DirectoryInfo(_rollbackLocation), new DirectoryInfo(_installationLocation), progressStatusMessage, cancellationToken);

                // Runs only after every file came back, since it deletes the rollback directory
                // with everything still in it.
                CleanupRollbackDirectory();
            }
            catch (Exception e)
            {
                _logger?.LogError(e.Message);
                _logger?.LogError(e.StackTrace);
                _logger?.LogInformation("Rolling back changes failed");
                // The rollback copy is kept when the restore fails, so a second restore
                // attempt can still use it.
                throw;
            }
        }

        // Creates a zip archive of the files in the rollback directory
        public bool Archive(string archivePath)
        {
            // result reports whether the zip was written; the default token means this call cannot
            // be cancelled from here.
            ZipUtils.CreateZipFile(_rollbackLocation, archivePath, out bool result, (ILogger)null, (ZipProgressCallback)null, default(CancellationToken));;

            if (result)
            {
                // The rollback files are removed once they are archived
                this.Cleanup();
            }

            // Returns the zip result even when the cleanup failed, because Cleanup only logs its
            // errors.
            return result;
        }

        // Removes the files in the rollback directory
        public void Cleanup()
        {
            // Errors are logged and swallowed, so a file that cannot be deleted leaves the
            // rollback directory in place without stopping the caller.
            try
            {
               
                    CleanupRollbackDirectory();

            }
            catch (Exception e)
            {
                _logger?.LogError("Cleanup Failed " + e.Message);
            }
        }

        // Performs a recursive move of the source directory into the destination directory
        private void MoveFiles(DirectoryInfo source, DirectoryInfo destination,  UpdateRollbackProgressCallback progressStatusMessage=null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Symlinked directories are recreated as links at the destination and deleted from
                // the source before the file scan, so the scan below no longer sees them or
                // anything under them.
                ProcessSymLinkDirectories(source, destination);
                FileInfo[] sourceFiles = source.GetFiles("*", SearchOption.AllDirectories); //pre-scanning the files so that progress reporting can be accurate.

                if (sourceFiles == null) throw new Exception("No Files Moved To Rollback, " + source.FullName + " is empty or does not exist");

                int count = 0;
                int total = sourceFiles.Length;
                foreach (var sourceFile in sourceFiles)
                {
                 
                    // Checked before each file; files already moved stay at the destination, and
                    // the catch below reports the failure before rethrowing.
                    if (cancellationToken.IsCancellationRequested)
                        throw new OperationCanceledException();

                    var fileDestination = PlatformUtilities.ReplaceBasePath(sourceFile.FullName, source.FullName, destination.FullName);

                    var directory=PlatformUtilities.ReplaceBasePath(sourceFile.DirectoryName, source.FullName, destination.FullName);

                    // The destination folder is created first because moving a file into a folder
                    // that does not exist fails.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // Link files are copied as links and not deleted here; links inside
                    // subdirectories go with the recursive deletion below.
                    if (PlatformUtilities.IsSymbolicLink(sourceFile.FullName))
                    {
                        PlatformUtilities.CopySymbolicLink(sourceFile.FullName, fileDestination, source.FullName, destination.FullName);
                    }
                    else
                    {
                        MoveFile(sourceFile, fileDestination);
                    }
                    
                    count++;
                    if (progressStatusMessage != null)
                    {
                        // With 40 files the callback sees (1, 40, false, false) through (40, 40,
                        // false, false), then a final (40, 40, true, false).
                        progressStatusMessage(count, total, false, false);
                    }
                }

                // Each source subdirectory is then deleted recursively with anything still in it,
                // while the source root itself is kept.
                foreach (DirectoryInfo sourceSubDir in source.GetDirectories())
                {
                    sourceSubDir.Delete(recursive: true);
                }

                // For an empty source no per-file calls happen and this is the only report, (0, 0,
                // true, false).
                if (progressStatusMessage != null)
                {
                    progressStatusMessage(total, total, true, false);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError(e.Message);
                _logger?.LogError(e.StackTrace);
                _logger?.LogInformation("Rolling back the file move changes to " + destination.FullName);
                if (progressStatusMessage != null)
                {
                    // The only call whose fourth argument is true.
                    progressStatusMessage(-1,-1,true,true);
                }

                throw;
            }
        }

        private void MoveFile(FileInfo sourceFile, string destinationFilePath)
        {
            // An IOException such as a sharing lock is retried: with the default 15000 there are
            // 15 one-second waits and up to 16 attempts, and with 2500 the budget goes 2500, 1500,
            // 500, -500, so the fourth failure is rethrown. Other exceptions, such as
            // UnauthorizedAccessException, are not retried.
            int totalRetryInMs = _retryTimeout;
            while (true)
            {
                try
                {
                    // Reset before each attempt, so the moved file arrives with Normal attributes
                    // rather than its original ones, such as read-only or hidden.
                    sourceFile.Attributes=FileAttributes.Normal;
                    // Overwriting lets a restore succeed when the installation directory was not
                    // emptied first.
                    sourceFile.MoveTo(destinationFilePath, true);
                }
                catch (IOException)
                {
                    if (totalRetryInMs > 0)
                    {
                        //if there is a lock(update being retained), then wait 1 second and retry
                        Thread.Sleep(1000);
                        totalRetryInMs -= 1000;
                        continue;
                    }

                    throw;
                }

                break;
            }
        }



        private void ProcessSymLinkDirectories(DirectoryInfo source, DirectoryInfo destination)
        {
           
            var symbolicDirectories =
                source.GetDirectories("*", SearchOption.AllDirectories).Where(file => 
                    PlatformUtilities.IsSymbolicLink(file.FullName)).ToArray();

            foreach (var symbolicDir in symbolicDirectories)
            {
                var fileDestination = PlatformUtilities.ReplaceBasePath(symbolicDir.FullName, source.FullName, destination.FullName);
                // The link's parent folder must exist at the destination, because links can sit
                // several levels deep and no files have been moved yet.
                var directory=PlatformUtilities.ReplaceBasePath(symbolicDir.Parent.FullName, source.FullName, destination.FullName);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                PlatformUtilities.CopySymbolicLink(symbolicDir.FullName, fileDestination, source.FullName, destination.FullName);
                symbolicDir.Delete();
            }
           
        }

        // Removes the contents of the rollback directory
        private void CleanupRollbackDirectory()
        {
            var rollbackDir = new DirectoryInfo(_rollbackLocation);
            // A missing directory is a no-op, so cleaning twice is harmless; the root itself goes
            // too, and CreateRollbackForInstallation creates it again.
            if (rollbackDir.Exists)
            {
                rollbackDir.Delete(recursive: true);
            }
        }

        // Removes the contents of the installation directory
        private void CleanupInstallationDirectory()
        {
            // Only the contents are deleted, so the directory stays for the files moved back into
            // it; a missing directory makes GetFiles throw, and UpdaterFailureRollBack logs and
            // rethrows that.
            var installDir = new DirectoryInfo(_installationLocation);

            foreach (var file in installDir.GetFiles())
            {
                file.Delete();
            }

            foreach (var subDir in installDir.GetDirectories())
            {
                subDir.Delete(recursive: true);
            }
        }
    }

    /// <summary>
    /// Thrown by CreateRollbackForInstallation in place of whatever failed during the move, so
    /// callers see this type rather than IOException or OperationCanceledException.
    /// </summary>
    [Serializable]
    public class UpdateRollbackFailureException : Exception
    {
        public UpdateRollbackFailureException() : base() { }

        public UpdateRollbackFailureException(string message) : base(message) {
        }
        public UpdateRollbackFailureException(string message, Exception innerException) : base(message, innerException) {

        }

        protected UpdateRollbackFailureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
