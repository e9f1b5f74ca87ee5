namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// CapitalizationHint
    /// </summary>
    /// <remarks>List must align with the equivalent native enumeration.</remarks>
    public enum CapitalizationHint
    {
        /// <summary>
        /// LowerCase
        /// </summary>
        LowerCase,

        /// <summary>
        /// InitialUpperCase
        /// </summary>
        InitialUpperCase,

        /// <summary>
        /// UpperCase
        /// </summary>
        UpperCase,

        /// <summary>
        /// ForceLowerCase
        /// </summary>
        ForceLowerCase
    }
}
