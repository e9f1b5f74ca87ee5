/*
 * One settings source; a null UpdaterSettings means "try the next source".
 */
namespace Briredex.Updater.Common.ConfigSettings
{
  public interface ISettingsProvider
  {
    UpdaterConfigSettings GetConfigSettings();
  }
}
