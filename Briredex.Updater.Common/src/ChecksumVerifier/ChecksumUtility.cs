using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Briredex.Updater.Common.ChecksumVerifier
{
  public enum ChecksumFormat
  {
    HexString,
    Base64String
  }

  /// <summary>
  /// Passing -1 counts with error true signals failure.
  /// </summary>
  public delegate void VerificationProgress(long processedEntries, long totalEntries, bool completed, bool error);

  /// <summary>
  /// Throttling sleeps after each buffer read, easing disk load during background checks.
  /// </summary>
  public class ChecksumUtility
  {
    public bool _shouldThrottle = false;
    public int _throttleTime = 500;
    public ChecksumUtility(
      bool shouldThrottle = false, 
      int throttleTime = 500)
    {
      _shouldThrottle = shouldThrottle;
      _throttleTime = throttleTime;
    }

    /*
     *  Generates a checksum for the file at the path.
     */
    public string GenerateChecksumFromFile(
      string path,
      ChecksumFormat format = ChecksumFormat.HexString,
      VerificationProgress progressCallback = null,
      CancellationToken cancellationToken = default)
    {
      using var md5 = MD5.Create();
      using (var stream = File.OpenRead(path))
      {
        // Reads in 10,000,000-byte chunks; a 25 MB file takes three reads plus a final zero-length
        // one.
        var readBuffer = 10000000;
        var bytesRead = 0;
        var buffer = new byte[readBuffer];
        long fileSize = stream.Length;
        long processedBytes = 0;
        while ((bytesRead = stream.Read(buffer, 0, readBuffer)) > 0)
        {
          md5.TransformBlock(buffer, 0, bytesRead, buffer, 0);
          processedBytes += bytesRead;
          progressCallback?.Invoke(processedBytes, fileSize, false, false);
          if (_shouldThrottle)
          {
            Thread.Sleep(_throttleTime);
          }

          if(cancellationToken.IsCancellationRequested)
          {
            progressCallback?.Invoke(-1, fileSize, true, true);
            throw new OperationCanceledException();
          }
        }
        // Process the last part of the file
        md5.TransformFinalBlock(buffer, 0, bytesRead);
        // Reports success with error set to true, unlike the failure convention elsewhere.
        progressCallback?.Invoke(fileSize, fileSize, true, true);

        if(format == ChecksumFormat.HexString)
        {
          // Lowercase hex is the form stored in manifests; comparison is case-sensitive.
          return Convert.ToHexString(md5.Hash).ToLower();
        }
        return Convert.ToBase64String(md5.Hash);
      }
    }

    /*
     *  Generates the checksums for the files at the directory
     */
    public string[] GenerateChecksumsFromDirectory(
      string path,
      ChecksumFormat format = ChecksumFormat.HexString,
      VerificationProgress progressCallback = null, 
      CancellationToken cancellationToken = default)
    {
      // Top level only, not recursive.
      var files = GetFilesFromDirectory(path);
      var retVal = new string[files.Length];
      var totalEntries = files.Length;

      for (var i = 0; i < files.Length; i++)
      {
        var checksum = GenerateChecksumFromFile(files[i].FullName, format, progressCallback, cancellationToken);
        retVal[i] = checksum;
        progressCallback?.Invoke(i + 1, totalEntries, true, true);
      }

      progressCallback?.Invoke(totalEntries, totalEntries, true, true);

      return retVal;
    }

    /*
     *  Gets all the FileInfo from the directory.
     */
    private static FileInfo[] GetFilesFromDirectory(string path)
    {
      var startingDirectory = new DirectoryInfo(path);
      return startingDirectory.GetFiles();
    }

    /*
     *  Generates a checksum and compares it to the passed in one. Returns true if they are the same, false if not.
     */
    public bool VerifyChecksumFromFile(
      string path, 
      string checksum,
      ChecksumFormat format = ChecksumFormat.HexString,
      VerificationProgress progressCallback = null, 
      CancellationToken cancellationToken = default)
    {
      if (string.Compare(GenerateChecksumFromFile(path, format, progressCallback, cancellationToken), checksum) == 0)
        return true;

      return false;
    }

    /*
     *  Checks the two given directories to see if: they contain same number of files,
     *  and that the checksum of each of the equivalant files is identical.
     */
    public bool VerifyChecksumsFromDirectory(
      string path, 
      string[] checksums, 
      ChecksumFormat format = ChecksumFormat.HexString,
      VerificationProgress progressCallback = null,
      CancellationToken cancellationToken = default)
    {
      // If no checksums given, abort;
      if (checksums.Length < 1)
      {
        throw new ArgumentException("Given list of checksums is empty.");
      }

      var paths = GenerateChecksumsFromDirectory(path, format, progressCallback, cancellationToken);

      // If no files or differing number of files, abort;
      if (paths.Length < 1)
      {
        throw new InvalidOperationException("Given directory is empty.");
      }

      // Compares as sorted multisets, so file order does not matter but counts must match.
      return checksums.OrderBy(i => i).SequenceEqual(paths.OrderBy(i => i));
    }

  }
}
