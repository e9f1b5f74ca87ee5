/*
 * Turns configuration keys under SharedDataPaths into full directory and file paths shared with
 * the main application. Paths are composed through an injected IFileSystem. The directory
 * properties (BasePath, LogsPath, TempPath, PendingUpdatesPath, RollbackVersionsPath) pass a path
 * relative to BasePath to PlatformUtilities.CreateSharedDataDirectory and return its FullName.
 * They do this again on every read, with no caching. The file properties instead join
 * PlatformUtilities.GetOSSharedDataPath themselves and never call the directory helper.
 */
using Microsoft.Extensions.Configuration;
using System.IO.Abstractions;
using Briredex.Updater.Common.Platform;

namespace Briredex.Updater.Common.AppSettings
{
  public class FilePathHelper
  {

    protected IConfiguration _configuration;
    protected readonly IFileSystem _fileSystem;
    public FilePathHelper(
        IConfiguration configuration,
        IFileSystem fileSystem)
    {
      _configuration = configuration;
      _fileSystem = fileSystem;

      // determines the root directory so that all other shared (to/from main app) paths can exist
      _ = BasePath;
    }

    public virtual string BasePath
    {
      // Passes the raw configured value; the other directory properties combine their own key
      // beneath this same value.
      get => PlatformUtilities.CreateSharedDataDirectory(_configuration["SharedDataPaths:BasePath"], _fileSystem).FullName;
    }

    public virtual string LogsPath
    {
      // If the Logs key held a rooted path, Path.Combine would return it alone and drop BasePath.
      get => PlatformUtilities.CreateSharedDataDirectory(
          _fileSystem.Path.Combine(_configuration["SharedDataPaths:BasePath"],
          _configuration["SharedDataPaths:Logs"]), _fileSystem).FullName;
    }

    public virtual string TempPath
    {
      get => PlatformUtilities.CreateSharedDataDirectory(
          _fileSystem.Path.Combine(_configuration["SharedDataPaths:BasePath"],
          _configuration["SharedDataPaths:Temp"]), _fileSystem).FullName;
    }

    public virtual string PendingUpdatesPath(string productId)
    {
      // Each productId gets its own subdirectory. For example, product "p" resolves under
      // BasePath/PendingUpdates/p.
      return PlatformUtilities.CreateSharedDataDirectory(
          _fileSystem.Path.Combine(
            _configuration["SharedDataPaths:BasePath"], 
            _configuration["SharedDataPaths:PendingUpdates"],
            productId), _fileSystem).FullName;
    }

    public virtual string RollbackVersionsPath
    {
      get => PlatformUtilities.CreateSharedDataDirectory(
          _fileSystem.Path.Combine(
            _configuration["SharedDataPaths:BasePath"],
          _configuration["SharedDataPaths:RollbackVersions"]), _fileSystem).FullName;
    }

    public virtual string ApplicationRegistry
    {
      // Only composes a file path; unlike the directory properties, it does not pass through
      // CreateSharedDataDirectory.
      get => _fileSystem.Path.Combine(
          PlatformUtilities.GetOSSharedDataPath(),
          _configuration["SharedDataPaths:BasePath"],
          _configuration["SharedDataPaths:ApplicationRegistry"]);
    }

    public virtual string ProxyConfig
    {
      // Unlike the other file paths, this one skips BasePath and sits directly under the OS shared
      // data path.
      get => _fileSystem.Path.Combine(
          PlatformUtilities.GetOSSharedDataPath(),
          _configuration["SharedDataPaths:ProxySettingsFile"]);
    }

    public virtual string GlobalSettingsFilePath
    {
      // The file that DnsSettingsProvider writes and FileSettingsProvider reads by default.
      get => _fileSystem.Path.Combine(
            PlatformUtilities.GetOSSharedDataPath(),
            _configuration["SharedDataPaths:BasePath"],
            _configuration["SharedDataPaths:GlobalSettingsFile"]);
    }
  }
}
