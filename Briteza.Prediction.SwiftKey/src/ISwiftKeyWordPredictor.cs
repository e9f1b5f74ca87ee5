namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines the API contract for an interface to SwiftKey's prediction engine.
    /// </summary>
    public interface ISwiftKeyWordPredictor : IWordPredictor, IDisposable
    {
        /// <summary>
        /// Retrieves a list of predicted next words for a given context.
        /// </summary>
        /// <param name="history">The conversation history.</param>
        /// <param name="context">The current word.</param>
        /// <param name="separator">The character to use as conversation delimiter (CES-01 only).</param>
        /// <param name="numPredictions">The maximum number of predictions, which was given to constructor (obsolete, dynamically retrieved from predictor initialisation).</param>
        /// <param name="predictionsAction">The action to call when predictions are ready. Parameter is not null.</param>
        /// <param name="capitalizationHint">Hint used to joint case predictions and correction results.</param>
        void GetPredictions(string history, string context, string separator, int numPredictions, Action<IReadOnlyList<string>> predictionsAction, CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase);

        /// <summary>
        /// The maximum number of predictions retrievable when there is no current word (i.e. new word predict).
        /// </summary>
        int MaxPredictionsRetrievableWithNoContext { get; }

        /// <summary>
        /// Given the text typed so far and the text predicted, this method return a set of actions to peform on the text using the punctuator.
        /// </summary>
        /// <param name="existing">The text that was already present in the buffer.</param>
        /// <param name="added">The text that is about to be added to the buffer.</param>
        /// <param name="predicted">The text that is about to replace any existing preceeding word.</param>
        /// <param name="callback">The action to call when predictions are ready. Parameter is not null.</param>
        void GetPunctuatorActions(string existing, string added, string predicted, Action<IEnumerable<PunctuatorAction>> callback);

        /// <summary>
        /// Determines if the supplied context is sentence initial.
        /// </summary>
        /// <param name="context">The preceeding text (prior to the current word).</param>
        /// <param name="callback">True if the <paramref name="context"/> represents a sentence initial context.</param>
        void IsSentenceInitial(string context, Action<bool> callback);

        /// <summary>
        /// Updates the dynamic model.
        /// </summary>
        /// <param name="sequenceText">Ignored.</param>
        void UpdateDynamicModel(string sequenceText);
    }
}
