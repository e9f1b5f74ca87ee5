namespace Briteza.Prediction
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A word predictor made by an <see cref="IPredictionEngine"/> for one language.
    /// </summary>
    public interface IWordPredictor
    {
        /// <summary>
        /// Gets the UID of the engine that made this predictor.
        /// </summary>
        string EngineUid { get; }

        /// <summary>
        /// Finds prediction candidates from the sentence context.
        /// </summary>
        /// <param name="sentenceContext">Text context leading up to the current prediction.</param>
        /// <param name="wordContext">Text being actively completed.</param>
        /// <param name="numPredictions">The desired number of predictions.</param>
        /// <param name="predictionsAction">Action to run once predictions have been computed.</param>
        void GetPredictions(string sentenceContext, string wordContext, int numPredictions, Action<IReadOnlyList<string>> predictionsAction);
    }
}
