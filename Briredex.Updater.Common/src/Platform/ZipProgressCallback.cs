/*
 * Zip progress callback with VerificationProgress's four-argument shape.
 */
namespace Briredex.Updater.Common.Platform
{
  public delegate void ZipProgressCallback(
  long processedEntries, 
  long totalEntries,
  bool completed,
  bool error);
}
