/*
 * Global setting names; the last four alias the first four values.
 */
namespace Briredex.Updater.Common.Models
{
  public enum SettingNames
  {
    CheckIn,
    Auto_Check,
    Auto_Download,
    Locale,
    DisableCountdownUntilDate,
    LastUserDaemonCheckIn = CheckIn,
    UpdaterBackGroundScan = Auto_Check,
    AutomaticDownloadEnabled = Auto_Download,
    Language = Locale
  }
}
