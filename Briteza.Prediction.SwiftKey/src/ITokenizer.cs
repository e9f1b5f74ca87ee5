namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an object that can convert a block of text into a
    /// <see cref="ISequence"/>.
    /// </summary>
    public interface ITokenizer
    {
        /// <summary>
        /// Splits a string (in a given context) into a sequence.
        /// </summary>
        /// <param name="value">The value to split.</param>
        /// <returns>A <see cref="ISequence"/> representing the tokenized value.</returns>
        Task<ISequence> Split(string value);

        /// <summary>
        /// Splits a string (in a given context) into a <see cref="IContextCurrentWord"/>.
        /// </summary>
        /// <param name="value">The value to split).</param>
        /// <param name="contextSize">The size of the context to check.</param>
        /// <param name="atStartOfMessage">True if the message starts at the start of the message.</param>
        /// <returns>The contextCurrentWord object.</returns>
        Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage);
    }
}
