using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Briteza.Prediction.SwiftKey;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PredictionSdk;

namespace PelteMex.Rubicon.Electron.Services
{
  /// <summary>
  /// Word prediction for the app's current language, through the SwiftKey engine over the
  /// prediction SDK. Model archives ("&lt;lang&gt;.zip") are read from PredictionStaticDataPath; the
  /// extracted and the learned models go under PredictionWorkingDataPath.
  /// </summary>
  public class TextPredictionService : IPredictionService
  {
    private readonly SwiftKeyPredictionEngine _engine;
    private string _language;
    private ISwiftKeyWordPredictor _predictor;

    public TextPredictionService(IFilePathService filePathService)
    {
      // No licence key is made up here.
      _engine = new SwiftKeyPredictionEngine(new NGramSdk(), new BritezaSwiftkeyPathProvider(filePathService),
        new BritezaPredictionLogger(), new BritezaPredictionZipFileService(), string.Empty);
    }

    public event SimpleValidationDelegate OnSimpleValidation;

    /// <summary>
    /// An empty list when the language has no model archive, so the predictor buttons fall back to
    /// the word dictionary. A word typed with a capital, or a sentence start, gives capitalised
    /// predictions.
    /// </summary>
    public async Task<List<string>> GetPredictionListAsync(string text)
    {
      text = text ?? string.Empty;
      var language = LWDataManager.LanguageManager?.Model?.CultureBoss?.CurrentLanguage?.ISOName ?? CultureInfo.CurrentUICulture.Name;
      if (language != _language)
      {
        _language = language;
        _predictor?.Dispose();
        _predictor = _engine.HasLanguage(language) ? _engine.CreateWordPredictor(language) : null;
      }
      var predictor = _predictor;
      if (predictor == null)
      {
        return new List<string>();
      }

      int wordStart = text.Length;
      while (wordStart > 0 && LWDataManager.IsWordCharacter(text[wordStart - 1]))
      {
        wordStart--;
      }
      string history = text.Substring(0, wordStart);
      string word = text.Substring(wordStart);

      var sentenceInitial = new TaskCompletionSource<bool>();
      if (word.Length == 0)
      {
        predictor.IsSentenceInitial(history, sentenceInitial.SetResult);
      }
      else
      {
        sentenceInitial.SetResult(char.IsUpper(word[0]));
      }
      var hint = await sentenceInitial.Task ? CapitalizationHint.InitialUpperCase : CapitalizationHint.LowerCase;

      var predictions = new TaskCompletionSource<IReadOnlyList<string>>();
      predictor.GetPredictions(history, word, string.Empty, predictor.MaxPredictionsRetrievableWithNoContext, predictions.SetResult, hint);
      return (await predictions.Task).Where(p => OnSimpleValidation?.Invoke(p.ToLower()) ?? true).ToList();
    }
  }
}
