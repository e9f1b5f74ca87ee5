namespace Briteza.Prediction
{
    /// <summary>
    /// A prediction engine: describes itself and makes word predictors for the languages it has.
    /// </summary>
    public interface IPredictionEngine
    {
        /// <summary>
        /// Gets the description of the engine.
        /// </summary>
        PredictionEngineInfo Info { get; }

        /// <summary>
        /// Determines whether the engine has a model for the language.
        /// </summary>
        /// <param name="languageCode">The language code, for example "en-US".</param>
        bool HasLanguage(string languageCode);

        /// <summary>
        /// Makes a word predictor for the language.
        /// </summary>
        /// <param name="languageCode">The language code, for example "en-US".</param>
        IWordPredictor FactoryWordPredictor(string languageCode);
    }
}
