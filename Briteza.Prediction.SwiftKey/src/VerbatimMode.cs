namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// VerbatimMode
    /// </summary>
    public enum VerbatimMode
    {
        /// <summary>
        /// Disabled
        /// </summary>
        Disabled,

        /// <summary>
        /// Enabled
        /// </summary>
        Enabled
    }
}
