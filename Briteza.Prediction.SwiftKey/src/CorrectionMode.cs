namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// CorrectionMode
    /// </summary>
    public enum CorrectionMode
    {
        /// <summary>
        /// Default
        /// </summary>
        Default,
        
        /// <summary>
        /// Aggressive
        /// </summary>
        Aggressive
    }
}
