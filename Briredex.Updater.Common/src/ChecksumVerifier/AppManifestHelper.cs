/*
 * Writes and checks manifest.json, which lists every file under an application folder with its
 * size and MD5 hex digest. CreateManifestFile walks the folder recursively and hashes each file
 * with ChecksumUtility. It stores each path relative to the folder. VerifyFiles reloads that
 * manifest and checks each listed file's existence, size and digest. Both report through
 * VerificationProgress as (processed, total, completed, error), where (-1, -1, true, true) marks a
 * failure. Errors are logged through the optional logger and turned into false or null rather than
 * thrown.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Briredex.Updater.Common.Platform;

namespace Briredex.Updater.Common.ChecksumVerifier
{
  public class AppManifestHelper
  {
    private readonly ILogger _logger;
    public AppManifestHelper(ILogger logger = null)
    {
      _logger = logger;
    }

    /// <summary>
    /// Any failure, including a missing file or malformed JSON, yields null; VerifyFiles treats
    /// null as a failed verification.
    /// </summary>
    public AppManifestDetails LoadManifestFile(string path)
    {
      try
      {
        using (StreamReader readBuild = new StreamReader(File.OpenRead(path)))
        {
          return JsonConvert.DeserializeObject<AppManifestDetails>(readBuild.ReadToEnd());
        }
      }
      catch(Exception e)
      {
        _logger?.LogError($"Unable to read manifest file, is this an initial installation?{e}");
        return null;
      }
    }

    public bool CreateManifestFile(
      string appFolderPath,
      string applicationId,
      string version,
      string platform,
      VerificationProgress progressCallback = null,
      CancellationToken cancellationToken = default)
    {
      // On macOS, an existing Contents/Resources/manifest.json is reused; otherwise the manifest
      // goes at the folder root.
      var pathToManifestFile = GetManifestFilePath(appFolderPath);
      try
      {
        var root = new DirectoryInfo(appFolderPath);
        var checksumUtility = new ChecksumUtility();
        // Recursive; the manifest file itself is left out so a rewrite never lists the old one.
        var fullManifestPath = Path.GetFullPath(pathToManifestFile);
        var fileInfos = root.GetFiles("*", SearchOption.AllDirectories)
                        .Where(file => !string.Equals(file.FullName, fullManifestPath, StringComparison.Ordinal))
                        .Select(file => file).ToArray();

        var details = new AppManifestDetails();
        details.Application_Id = applicationId;
        details.Application_Version = version;
        details.Platform = platform;

        var fileEntryList = new List<FileEntries>();
        var totalFiles = fileInfos.Length;
        var processedFiles = 0;
        foreach (var file in fileInfos)
        {
          var entry = new FileEntries();
          // Size is stored as decimal text and parsed back with Convert.ToInt64 during
          // verification.
          entry.SizeInBytes = file.Length.ToString();
          // Every generated entry is checked; only an entry edited to true is skipped by
          // VerifyFiles.
          entry.IgnoreVerification = false;
          // Per-chunk progress is suppressed so the callback only sees file counts. Cancellation
          // raises OperationCanceledException, which the catch below turns into false.
          entry.Md5 = checksumUtility.GenerateChecksumFromFile(file.FullName, progressCallback: null, cancellationToken: cancellationToken);
          // Example: folder C:\App and file C:\App\bin\x.dll give the entry "bin/x.dll".
          entry.Entry = CreateEntryName(appFolderPath, file.FullName);
          fileEntryList.Add(entry);
          processedFiles++;
          progressCallback?.Invoke(processedFiles, totalFiles, false, false);
        }

        details.File_Entries = fileEntryList.ToArray();
        if (File.Exists(pathToManifestFile))
        {
          File.Delete(pathToManifestFile);
        }
        File.WriteAllText(pathToManifestFile, JsonConvert.SerializeObject(details));

        progressCallback?.Invoke(totalFiles, totalFiles, true, false);

        return true;
      }
      catch (Exception e)
      {
        // Whether the failure came before or after the delete above, no manifest is left
        // afterwards, so a later VerifyFiles returns false.
        try
        {
          if (File.Exists(pathToManifestFile))
          {
            File.Delete(pathToManifestFile);
          }
        }
        finally
        {
          // Runs even if the delete throws; in that case the delete's exception leaves the method
          // after the original error is logged.
          _logger?.LogError($"Critical Error occured creating manifest {e}");
        }
      }

      progressCallback?.Invoke(-1, -1, true, true);

      return false;
    }

    public bool VerifyFiles(
      string appfolderPath,
      VerificationProgress progressCallback = null, 
      CancellationToken cancellationToken = default)
    {
      try
      {
        var res = true;
        var manifestPath = GetManifestFilePath(appfolderPath);
        // A missing or unreadable manifest returns false without any callback.
        var details = LoadManifestFile(manifestPath);

        if (details == null)
        {
          return false;
        }

        // A manifest with no File_Entries array throws here, and the catch below reports an error.
        var totalEntries = details.File_Entries.Length;
        var processedEntries = 0;
        foreach (var entry in details.File_Entries)
        {
          // Checked once per entry only, since the hashing call below gets no token; the thrown
          // exception ends in the catch and returns false.
          if (cancellationToken.IsCancellationRequested)
          {
            throw new OperationCanceledException();
          }
          // Verify entries are present
          var fileToCheck = Path.Combine(appfolderPath, entry.Entry);
          if (File.Exists(fileToCheck))
          {
            var fileInfo = new FileInfo(fileToCheck);

            // Ignored entries and symbolic links are skipped without advancing processedEntries,
            // so counts can stay below the total until the final callback.
            if (entry.IgnoreVerification)
            {
              continue;
            }

            var checksum = new ChecksumUtility();

            if(PlatformUtilities.IsSymbolicLink(fileInfo.FullName))
            {
              continue;
            }

            // The cheap size check runs before hashing. A mismatch skips the hash, and a
            // non-numeric size throws into the catch.
            if (fileInfo.Length != Convert.ToInt64(entry.SizeInBytes))
            {
              res = false;
              _logger?.LogInformation("The file size is not same as the manifest file - " + fileToCheck);
              continue;
            }

            // Compares case-sensitively against the lowercase hex this class writes, so a digest
            // stored in uppercase would fail.
            var dependencyVerification = checksum.VerifyChecksumFromFile(fileToCheck, entry.Md5);
            if (!dependencyVerification)
            {
              res = false;
              _logger?.LogInformation("Md5 checksum does not match manifest file - " + fileToCheck);
            }
            processedEntries++;
            progressCallback?.Invoke(processedEntries, totalEntries, false, false);
          }
          else
          {
            // A missing file reports an error callback but checking continues, and the final
            // callback below still signals completion without error.
            res = false;
            progressCallback?.Invoke(-1, -1, true, true);
            _logger?.LogInformation("Missing file: " + fileToCheck);
          }
        }

        progressCallback?.Invoke(totalEntries, totalEntries, true, false);

        return res;
      }
      catch (Exception e)
      {
        progressCallback?.Invoke(-1, -1, true, true);
        _logger?.LogError($"Critical Error verifying files {e}");
      }

      return false;
    }

    /// <summary>
    /// Replace removes every occurrence of inputPath, and the match only works when it is spelled
    /// as in FileInfo.FullName. TrimStart drops the leading separator whether or not inputPath
    /// ended with one.
    /// </summary>
    private static string CreateEntryName(string inputPath, string fileName)
    {
      var entry = fileName.Replace(inputPath, string.Empty);
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        entry = entry.Replace('\\', '/');
      }
      return entry.TrimStart('/');
    }

    /// <summary>
    /// The Resources location is only chosen if the file already exists there, so a first manifest
    /// on macOS is written at the root.
    /// </summary>
    private static string GetManifestFilePath(string appFolderPath)
    {
      if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
      {
        var pathToManifestFile = Path.Combine(appFolderPath, "Contents", "Resources", "manifest.json");
        if (File.Exists(pathToManifestFile))
        {
          return pathToManifestFile;
        }
      }
      return Path.Combine(appFolderPath, "manifest.json");
    }
  }
}
