namespace Briteza.Prediction.SwiftKey
{
    using System.Threading.Tasks;

    /// <summary>
    /// Represents an object that provides prediction services for SwiftKey.
    /// </summary>
    public interface IPredictor
    {
        /// <summary>
        /// Retrieve predictions for the provided context.
        /// </summary>
        /// <param name="context">The <see cref="IContextCurrentWord"/> for querying the language model.</param>
        /// <param name="filter">The <see cref="IResultsFilter"/> for query results.</param>
        Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter);

        /// <summary>
        /// Retrieve predictions for the provided history and current word.
        /// </summary>
        /// <param name="history">The conversation history.</param>
        /// <param name="context">The current word.</param>
        /// <param name="filter">The results filter.</param>
        /// <param name="capitalizationHint">The capitalization hint.</param>
        Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint);
    }
}
