namespace Briteza.Prediction.SwiftKey
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Describes an object capable of examining text and performing transformations on it based
    /// upon punctuation rules.
    /// </summary>
    public interface IPunctuator
    {
        /// <summary>
        /// Gets a set of actions from the punctuator engine given the supplied text.
        /// </summary>
        /// <param name="existing">The text that was already present in the buffer.</param>
        /// <param name="added">The text that is about to be added to the buffer.</param>
        /// <param name="prediction">The text that is about to replace any existing preceeding word.</param>
        /// <returns>The list of resulting punctuator actions.</returns>
        Task<IEnumerable<PunctuatorAction>> GetPunctuatorActions(string existing, string added, string prediction);

        /// <summary>
        /// Loads autocorrect rules from a file into the punctuator engine for local correctins.
        /// </summary>
        /// <param name="fileName"> The full path to a file containing autocorrect rules.</param>
        /// <returns>True if the rules were successfully added.</returns>
        /// <remarks>
        /// This functionality is very fragile as it relies heavily on compatibility between
        /// the expectations of the native SDK and the set of resources that are expected on
        /// disk. If in any doubt, avoid this method.
        /// </remarks>
        Task<bool> AddRulesFromFile(string fileName);
    }
}
