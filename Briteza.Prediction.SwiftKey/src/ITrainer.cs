namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an object that adds sequences to models within the
    /// engine.
    /// </summary>
    public interface ITrainer
    {
        /// <summary>
        /// Adds a sequence to all models in the engine.
        /// </summary>
        /// <param name="sequence">The sequence to add.</param>
        Task AddSequence(ISequence sequence);

        /// <summary>
        /// Adds a sequence to models in the engine filtered by a selector.
        /// </summary>
        /// <param name="sequence">The sequence to add.</param>
        /// <param name="selector">A selector object to match model tags.</param>
        Task AddSequence(ISequence sequence, ITagSelector selector);

        /// <summary>
        /// Writes all the dynamic models to disk.
        /// </summary>
        /// <returns>True if all models are successfully dumped to disk.</returns>
        Task<bool> Write();
    }
}
