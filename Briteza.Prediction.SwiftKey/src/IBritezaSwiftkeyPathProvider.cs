namespace Briteza.Prediction.SwiftKey
{
    /// <summary>
    /// Provides the paths for SwiftKey model files and directories for this device.
    /// </summary>
    public interface IBritezaSwiftkeyPathProvider
    {
        /// <summary>
        /// The path to the archive containing the SwiftKey model.
        /// </summary>
        string SwiftKeyModelArchivePath { get; }

        /// <summary>
        /// The path for the static model files.
        /// </summary>
        string StaticWorkingPath { get; }

        /// <summary>
        /// Path for extracting and storing the dynamic NGM file, if stored.
        /// </summary>
        string DynamicWorkingPath { get; }

        /// <summary>
        /// The temporary path for writing new NGM files to before they're written to their permanent location.
        /// </summary>
        string DesiredTempPath { get; }

        /// <summary>
        /// The full path to the default punctuation rules file.
        /// </summary>
        string SwiftKeyDefaultPunctuationFilePath { get; }
    }
}
