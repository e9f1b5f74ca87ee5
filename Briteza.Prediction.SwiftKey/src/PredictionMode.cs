namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// PredictionMode
    /// </summary>
    public enum PredictionMode
    {
        /// <summary>
        /// CurrentWordPredict
        /// </summary>
        CurrentWordPredict,

        /// <summary>
        /// RetrospectiveCorrect
        /// </summary>
        RetrospectiveCorrect
    }
}
