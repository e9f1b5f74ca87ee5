namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Represents a prediction.
    /// </summary>
    public interface IPrediction
    {
        /// <summary>
        /// Gets the number of characters that should be taken from the context
        /// to provide replacement functionality.  E.g. 0 just concatenates to the context,
        /// 1 replaces the last character with the prediction and so on.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets the predicted text.
        /// </summary>
        string Prediction { get; }
    }
}
