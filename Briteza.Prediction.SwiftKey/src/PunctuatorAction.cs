namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Types of actions that the punctuator engine suggests.
    /// </summary>
    /// <remarks>List must align with the equivalent native enumeration.</remarks>
    public enum PunctuatorAction
    {
        /// <summary>
        /// Erase the character before text cursor in the buffer.
        /// </summary>
        Backspace,

        /// <summary>
        /// Insert " " or " " as a suffix (or "†" as a prefix) of the prediction.
        /// </summary>
        InsSpace,

        /// <summary>
        /// Insert a language specific space (" ", " ", " " or "†")
        /// </summary>
        InsLangSpecificSpace,

        /// <summary>
        /// Insert the prediction inplace of the current word.
        /// </summary>
        InsPrediction,

        /// <summary>
        /// Focus the text cursor to the beginning of prediction.
        /// </summary>
        InsFocus,

        /// <summary>
        /// Indicates the request is a "dumb mode" call (no text in the buffer).
        /// </summary>
        DumbMode
    }
}
