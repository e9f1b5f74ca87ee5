using System.IO;
using Briteza.Prediction.SwiftKey;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Electron.Services
{
  /// <summary>
  /// The prediction model paths under the app's prediction folders: the archives and the
  /// punctuation rules in the static data folder, the working models in the working data folder.
  /// </summary>
  public class BritezaSwiftkeyPathProvider : IBritezaSwiftkeyPathProvider
  {
    private readonly IFilePathService _filePathService;

    public BritezaSwiftkeyPathProvider(IFilePathService filePathService)
    {
      _filePathService = filePathService;
    }

    public string SwiftKeyModelArchivePath => _filePathService.PredictionStaticDataPath;
    public string StaticWorkingPath => Path.Combine(_filePathService.PredictionWorkingDataPath, "Static");
    public string DynamicWorkingPath => Path.Combine(_filePathService.PredictionWorkingDataPath, "Dynamic");
    public string DesiredTempPath => _filePathService.TempDataPath;
    public string SwiftKeyDefaultPunctuationFilePath => Path.Combine(_filePathService.PredictionStaticDataPath, "punctuation.txt");
  }
}
