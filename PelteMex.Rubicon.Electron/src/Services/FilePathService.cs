/*
 * Holds the folder paths supplied by the host. The constructor copies each entry of the "Paths"
 * dictionary into the property of the same name by reflection. It then builds symbol and language
 * file providers, both rooted at SymbolLibraryFolderPath. Paths are set only during construction,
 * and any property without a matching key stays null.
 */
using System;
using System.Collections.Generic;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;
using Atlas = RubiconInterface.Javascript.AtlasMiddlewareInterface.Atlas;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService(nameof(Atlas.GetFilePaths))]
  public class FilePathService : IFilePathService
  {
    public FilePathService(IDictionary<string, object> parameters)
    {
      // If "Paths" is absent or is not a string-keyed dictionary, no property is set and every
      // path stays null, including the one passed to the providers below.
      if (parameters.TryGetValue("Paths", out var pathsVal) &&
        pathsVal is IDictionary<string, object> paths)
      {
        foreach (var kvp in paths)
        {
          try
          {
            // GetProperty matches the key case-sensitively against public properties, and SetValue
            // can still reach the private setters. An unknown key gives a null PropertyInfo. A
            // non-string value, or a key naming a get-only property such as SymbolFileProvider,
            // makes SetValue throw.
            GetType().GetProperty(kvp.Key).SetValue(this, kvp.Value);
          }
          catch (Exception e)
          {
            // Any failure from the reflection call is rethrown with the offending key in the
            // message, and the original exception is kept as the inner one.
            throw new Exception("Error setting path for key " + kvp.Key, e);
          }
        }
      }
      // The providers are built after the loop because they need SymbolLibraryFolderPath to be set
      // already.
      SymbolFileProvider = new FileSystemSymbolFileProvider(SymbolLibraryFolderPath);
      LanguageFileProvider = new FileSystemLanguageFileProvider(SymbolLibraryFolderPath);
    }

    public ISymbolFileProvider SymbolFileProvider { get; }
    public ILanguageFileProvider LanguageFileProvider { get; }
    public string ApplicationPath { get; private set; }
    public string ExecutablePath { get; private set; }
    public string ApplicationDataPath { get; private set; }
    public string TempDataPath { get; private set; }
    public string LogsPath { get; private set; }
    public string UserDataPath { get; private set; }
    public string UserDocumentsPath { get; private set; }
    public string UserTemplatesPath { get; private set; }
    public string UserProjectsPath { get; private set; }
    public string UserGadgetsPath { get; private set; }
    public string UserRecordingsPath { get; private set; }
    public string UserTextFilesPath { get; private set; }
    public string SymbolLibraryFolderPath { get; private set; }
    public string SymbolLibraryDownloadFolderPath { get; private set; }
    public string SharedDataPath { get; private set; }
    public string StaticTemplatesPath { get; private set; }
    public string SharedTemplatesPath { get; private set; }
    public string SharedGadgetsPath { get; private set; }
    public string SharedDocsPath { get; private set; }
    public string SharedSoundsPath { get; private set; }
    public string SharedVideosPath { get; private set; }
    public string VoxEnginePath { get; private set; }
    public string VoxDataPath { get; private set; }
    public string FontsPath { get; private set; }
    public string PredictionStaticDataPath { get; private set; }
    public string PredictionWorkingDataPath { get; private set; }
    public string LicensePath { get; private set; }
    public string BoardmakerSharedDataPath { get; private set; }
    
    /// <summary>
    /// Returns the value stored under key, or null when the key is absent; a value that is not a
    /// string makes the cast throw.
    /// </summary>
    private string GetPath(IDictionary<string, object> paths, string key)
    {
      if (paths.TryGetValue(key, out var val))
      {
        return (string) val;
      }

      return null;
    }
  }
}
