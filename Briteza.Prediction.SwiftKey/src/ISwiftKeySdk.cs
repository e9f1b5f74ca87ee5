namespace Briteza.Prediction.SwiftKey
{
    using System;
    using System.Threading.Tasks;    

    /// <summary>
    /// Represents an initialized SwiftKey SDK. Must be <see cref="System.IDisposable.Dispose"/>'d to
    /// explicitly release native resources (there is no finalizer as disposal in some languages
    /// can lead to deadlocks).
    /// </summary>
    public interface ISwiftKeySdk : IDisposable
    {
        /// <summary>
        /// Creates a new session instance.
        /// </summary>
        /// <param name="license">The license string provided by SwiftKey.</param>
        /// <returns>A task that can be awaited.</returns>
        Task<ISession> CreateSession(string license);

        /// <summary>
        /// Creates a description of a statically sourced model set.
        /// </summary>
        /// <param name="filePath">The full path to the file containing the model set.</param>
        /// <returns>
        /// A task object that resolves to the interface and can be awaited.
        /// </returns>
        /// <exception cref="SwiftKeySdkException">
        /// Thrown when there is an issue with the specified file path.
        /// </exception>
        Task<IModelSetDescription> CreateModelSetDescription(string filePath);

        /// <summary>
        /// Creates a description of a dynamically sourced model set.
        /// </summary>
        /// <param name="filePath">The full path to the file containing the model set.</param>
        /// <param name="ngramOrder">The maximum n-gram order that the dynamic model should utilise.</param>
        /// <param name="tags">The compound-tag contained in the dynamic model file.</param>
        /// <param name="modelType">The type of dynamic model.</param>
        /// <returns>A task object that resolves to the interface and can be awaited.</returns>
        /// <exception cref="SwiftKeySdkException">
        /// Thrown when there is an issue with the specified file path.
        /// </exception>
        Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags = null, DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel);

        /// <summary>
        /// Creates a tag selector to ensure that only sequences are trained into models that match
        /// the provided selector pattern.  Currently does not provide configurabilty.
        /// </summary>
        /// <returns>An initialized tag selector.</returns>
        Task<ITagSelector> CreateAllModelsTagSelector();

        /// <summary>
        /// Creates an instance of a filter that dictates how predition results should be provided.  Different search types
        /// may be needed to handle certain languages.
        /// </summary>
        /// <param name="total">The maximum number of results to return.</param>
        /// <param name="capitalizationHint">Capitalization hint (defaults to lower case).</param>
        /// <param name="verbatimMode">Verbatim mode (defaults to <see cref="VerbatimMode.Enabled"/>).</param>
        /// <param name="predictionMode">Prediction mode (defaults to <see cref="PredictionMode.CurrentWordPredict"/>).</param>
        /// <param name="correctionMode">Correction mode (defaults to <see cref="CorrectionMode.Default"/>).</param>
        /// <param name="searchType">Search algorithm to be used (defaults to <see cref="PredictionSearchType.Normal"/>).</param>
        /// <returns>An initialized filter.</returns>
        Task<IResultsFilter> CreateResultsFilter(
            int total,
            CapitalizationHint capitalizationHint = CapitalizationHint.LowerCase,
            VerbatimMode verbatimMode = VerbatimMode.Enabled,
            PredictionMode predictionMode = PredictionMode.CurrentWordPredict,
            CorrectionMode correctionMode = CorrectionMode.Default,
            PredictionSearchType searchType = PredictionSearchType.Normal);
    }
}
