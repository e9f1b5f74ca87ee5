namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an object to determine if a sequence is a sentence initial.  Used to
    /// boost prediction confidence.
    /// </summary>
    public interface ISentenceSegmenter
    {
        /// <summary>
        /// Determines if the given sequence represents a sentence initial context.
        /// </summary>
        /// <param name="context">
        /// The sequence of tokens that represents the context up to the current word.
        /// </param>
        /// <returns>True if a sentence initial result.</returns>
        Task<bool> IsSentenceInitial(ISequence context);
    }
}
