/*
 * Reads updater flags from the registry's global settings and writes single flags back.
 */
using System;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.Common.ConfigSettings
{
  public class DBSettingsProvider : ISettingsProvider
  {
    private readonly ITDUpdaterRegistry _tdUpdaterRegistry;

    public DBSettingsProvider(ITDUpdaterRegistry tdUpdaterRegistry)
    {
      _tdUpdaterRegistry = tdUpdaterRegistry;
    }

    public UpdaterConfigSettings GetConfigSettings()
    {
      // The database source always reports AlterDBSettings as true.
      var updaterConfigSettings = new UpdaterConfigSettings()
      {
        Type = SettingsType.Database,
        AlterDBSettings = true,
        UpdaterSettings = LoadSettingsFromDB()
      };

      return updaterConfigSettings;
    }

    private UpdaterSettings LoadSettingsFromDB()
    {
      var updaterSettings = new UpdaterSettings();
      var globalSettings = _tdUpdaterRegistry.AddOrFetchAllGlobalSettings();
      var type = updaterSettings.GetType();
      foreach (var setting in globalSettings)
      {
        // Each stored name must match an UpdaterSettings property and hold text Convert.ToBoolean
        // accepts, such as "True". Otherwise GetProperty returns null or the conversion throws,
        // and the exception leaves the method.
        type.GetProperty(setting.Name).SetValue(updaterSettings, Convert.ToBoolean(setting.Value));
      }
      return updaterSettings;
    }

    public void UpdateConfigSettings(SettingNames name, bool value)
    {
      _tdUpdaterRegistry.UpdateGlobalSettings(name, value);
    }
  }
}
