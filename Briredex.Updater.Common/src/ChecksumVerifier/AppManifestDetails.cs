/*
 * JSON shape of manifest.json: app id, version, platform and per-file entries.
 */
namespace Briredex.Updater.Common.ChecksumVerifier
{
  public class AppManifestDetails
  {
    public string Application_Id { get; set; }   
    public string Application_Version { get; set; }
    public string Platform { get; set; }
    public FileEntries[] File_Entries { get; set; }
  }
}
