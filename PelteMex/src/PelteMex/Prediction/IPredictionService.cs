using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Prediction
{
    /// <summary>
    /// The app's word prediction: the predictor buttons fill from the list it gives for the text
    /// typed so far.
    /// </summary>
    public interface IPredictionService
    {
        /// <summary>
        /// Asked for each candidate, in lower case; a handler returning false drops it from the list.
        /// </summary>
        event SimpleValidationDelegate OnSimpleValidation;

        /// <summary>
        /// Gets the predicted words, best first, for the text up to the cursor; its last word, if
        /// unfinished, is the one being completed.
        /// </summary>
        /// <param name="text">The sentence typed so far.</param>
        Task<List<string>> GetPredictionListAsync(string text);
    }
}
