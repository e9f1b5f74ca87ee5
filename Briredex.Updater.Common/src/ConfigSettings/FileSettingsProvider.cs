/*
 * Reads updater flags from a local JSON file, by default the global settings file. AlterDBSettings
 * is true only when that file is absent. A present but malformed file throws out of
 * GetConfigSettings; JSON null yields null settings, so the manager moves on.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.IO;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.Models;

namespace Briredex.Updater.Common.ConfigSettings
{
  public class FileSettingsProvider : ISettingsProvider
  {
    private readonly FilePathHelper _filePathHelper;
    private string _filePath;

    public FileSettingsProvider(
        FilePathHelper filePathHelper)
    {
      _filePathHelper = filePathHelper;
      // Fixes the default path at construction; SetPath with null or empty restores it.
      SetPath(null);
    }

    public UpdaterConfigSettings GetConfigSettings()
    {
      var fileExists = File.Exists(_filePath);
      return new UpdaterConfigSettings()
      {
        Type = SettingsType.File,
        AlterDBSettings = !fileExists,
        UpdaterSettings = fileExists ? LoadSettingsFromFile(_filePath) : null
      };
    }

    private UpdaterSettings LoadSettingsFromFile(string path)
    {
      using (StreamReader readBuild = new StreamReader(File.OpenRead(path)))
      {
        return JsonConvert.DeserializeObject<UpdaterSettings>(readBuild.ReadToEnd());
      }
    }

    public void SetPath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        path = _filePathHelper.GlobalSettingsFilePath;
      }
      _filePath = path;
    } 
  }
}
