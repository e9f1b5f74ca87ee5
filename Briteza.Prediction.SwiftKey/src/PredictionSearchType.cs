namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Types of predictions, used to specify, for example, Pinyin search.
    /// </summary>
    public enum PredictionSearchType
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal,

        /// <summary>
        /// Pinyin
        /// </summary>
        Pinyin,

        /// <summary>
        /// Zhuyin
        /// </summary>
        Zhuyin,

        /// <summary>
        /// Cangjie
        /// </summary>
        Cangjie,

        /// <summary>
        /// Stroke
        /// </summary>
        Stroke,

        /// <summary>
        /// Japanese
        /// </summary>
        Japanese
    }
}
