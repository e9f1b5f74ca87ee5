namespace Briredex.Updater.Common.Models
{
  public enum SettingNames
  {
    CheckIn,
    Auto_Check,
    Auto_Download,
    Locale
  }
}
