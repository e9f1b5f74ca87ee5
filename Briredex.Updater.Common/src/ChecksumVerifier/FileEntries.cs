/*
 * One manifest record: relative path, MD5 hex, size text, skip flag.
 */
namespace Briredex.Updater.Common.ChecksumVerifier
{
  public class FileEntries
  {
    public string Entry { get; set; }
    public string Md5 { get; set; }
    public string SizeInBytes { get; set; }
    public bool IgnoreVerification { get; set; }
  }
}
