/*
 * One lookup result: the source that answered, its flags or null, and AlterDBSettings. DNS and
 * file set that flag true when they found nothing; the database always sets it true.
 */
using System;

namespace Briredex.Updater.Common.ConfigSettings
{
  public enum SettingsType
  {
    DNS,
    File,
    Database
  }

  public class UpdaterConfigSettings
  {
    public SettingsType Type { get; set; }
    public UpdaterSettings UpdaterSettings { get; set; }
    public bool AlterDBSettings { get; set; }
  }
  
  public class UpdaterSettings
  {
    public bool Auto_Check { get; set; }
    public bool Auto_Download { get; set; }
  }
}
