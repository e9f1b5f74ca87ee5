namespace Briteza.Prediction
{
    /// <summary>
    /// Describes a prediction engine.
    /// </summary>
    public class PredictionEngineInfo
    {
        /// <summary>
        /// Gets or sets the maker of the engine.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the version of the engine.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the unique UID of the engine.
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// Gets or sets whether the engine learns from the text the user writes.
        /// </summary>
        public bool SupportsDynamicModels { get; set; }
    }
}
