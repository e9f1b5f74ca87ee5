namespace Briteza.Prediction
{
    /// <summary>
    /// Unpacks the model archives of the prediction engines.
    /// </summary>
    public interface IBritezaPredictionZipFileService
    {
        /// <summary>
        /// Extracts every entry of a zip file into a folder, creating the folder.
        /// </summary>
        /// <param name="sourceArchivePath">The full path to the zip file.</param>
        /// <param name="destinationFolderPath">The folder to extract into.</param>
        void ExtractZipFile(string sourceArchivePath, string destinationFolderPath);
    }
}
