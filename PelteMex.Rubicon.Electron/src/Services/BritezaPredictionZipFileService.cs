/*
 * Passes the work to ZipFile.ExtractToDirectory, which creates the destination folder and throws
 * if an extracted file already exists there.
 */
using System.IO.Compression;
using Briteza.Prediction;

namespace PelteMex.Rubicon.Electron.Services
{
  /// <summary>
  /// Unpacks a prediction model archive.
  /// </summary>
  public class BritezaPredictionZipFileService : IBritezaPredictionZipFileService
  {
    public void ExtractZipFile(string sourceArchivePath, string destinationFolderPath)
    {
      ZipFile.ExtractToDirectory(sourceArchivePath, destinationFolderPath);
    }
  }
}
