namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// DynamicModelType
    /// </summary>
    public enum DynamicModelType
    {
        /// <summary>
        /// PrimaryDynamicModel
        /// </summary>
        PrimaryDynamicModel,

        /// <summary>
        /// OtherDynamicModel
        /// </summary>
        OtherDynamicModel,
    }
}
