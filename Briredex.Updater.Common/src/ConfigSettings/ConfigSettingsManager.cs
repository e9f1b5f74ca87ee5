/*
 * Answers the updater's Auto_Check, Auto_Download and AlterDBSettings flags. It takes them from
 * the first settings source whose result carries settings, trying DNS, then the local file, then
 * the database. The chosen UpdaterConfigSettings is kept in MemoryCache.Default for ten minutes,
 * so property reads within that window reuse one lookup. ClearCache makes the next read query the
 * sources again.
 */
using Microsoft.Extensions.Configuration;
using System;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.UpdaterRegistry;
using System.Runtime.Caching;

namespace Briredex.Updater.Common.ConfigSettings
{
  public class ConfigSettingsManager : IConfigSettingsManager
  {
    private const string Settings_Cache_Key = "UpdaterConfigSettings";
    private readonly FilePathHelper _filePathHelper;
    private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
    private readonly IConfiguration _configuration;

    public ConfigSettingsManager(
        FilePathHelper filePathHelper,
        ITDUpdaterRegistry tdUpdaterRegistry,
        IConfiguration configuration
      )
    {
      _filePathHelper = filePathHelper;
      _tdUpdaterRegistry = tdUpdaterRegistry;
      _configuration = configuration;
    }

    /// <summary>
    /// Each read goes through the cache, so reads on either side of an expiry may come from
    /// different sources.
    /// </summary>
    public bool Auto_Check { get => GetPrioritizedSettings().UpdaterSettings.Auto_Check; }
    public bool Auto_Download { get => GetPrioritizedSettings().UpdaterSettings.Auto_Download; }
    public bool AlterDBSettings {get => GetPrioritizedSettings().AlterDBSettings; }

    /// <summary>
    /// Static and process-wide: it clears the shared entry for every instance.
    /// </summary>
    public static void ClearCache()
    {
      MemoryCache.Default.Remove("UpdaterConfigSettings");
    }

    private UpdaterConfigSettings GetPrioritizedSettings()
    {
      var cache = MemoryCache.Default;
      var fileContents = (UpdaterConfigSettings)cache["UpdaterConfigSettings"];

      if (fileContents != null)
      {
        return fileContents;
      }

      // List order is priority order. DBSettingsProvider's result always carries a settings object
      // unless it throws.
      var providers = new System.Collections.Generic.List<ISettingsProvider>();
      providers.Add(new DnsSettingsProvider(_filePathHelper, _configuration));
      providers.Add(new FileSettingsProvider(_filePathHelper));
      providers.Add(new DBSettingsProvider(_tdUpdaterRegistry));

      foreach (var provider in providers)
      {
        var result = provider.GetConfigSettings();
        if (result.UpdaterSettings != null)
        {
          // Absolute expiry: changes in the file or database are picked up after at most ten
          // minutes unless ClearCache runs. The default result below is not cached.
          var policy = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(10) };
          cache.Set(Settings_Cache_Key, result, policy);
          return result;
        }
      }

      return new UpdaterConfigSettings()
      {
        Type = SettingsType.Database,
        AlterDBSettings = true,
        UpdaterSettings = new UpdaterSettings()
        {
          Auto_Check = true,
          Auto_Download = true
        }
      };
    }
  }
}
