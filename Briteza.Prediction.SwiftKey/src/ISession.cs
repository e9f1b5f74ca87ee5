namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an SDK session.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>
        /// Gets the trainer interface used to feedthe engine new sequences
        /// to update the language models.
        /// </summary>
        ITrainer Trainer { get; }

        /// <summary>
        /// Gets the interface used to convert source values to available
        /// <see cref="ISequence"/> objects.
        /// </summary>
        ITokenizer Tokenizer { get; }

        /// <summary>
        /// Gets the interface to be used for query providing prediction results.
        /// </summary>
        IPredictor Predictor { get; }

        /// <summary>
        /// Gets the interface that provides punctuation locgic.
        /// </summary>
        IPunctuator Punctuator { get; }

        /// <summary>
        /// Gets the interface that provides sentence segmentation information.
        /// </summary>
        ISentenceSegmenter SentenceSegmenter { get; }

        /// <summary>
        /// Loads the model set into the engine for prediction.
        /// </summary>
        /// <param name="description">A description of the model set to load.</param>
        /// <returns>True if successful.</returns>
        Task<bool> Load(IModelSetDescription description);

        /// <summary>
        /// Enables or disables stochastic tokenization in the session.  Useful for generating many messages from the same model and
        /// verifying the results.
        /// </summary>
        /// <param name="enable">True to enable stochastic tokenization.</param>
        /// <returns>A task that awaits completion.</returns>
        Task EnableStochasticTokenization(bool enable);
    }
}
