namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Used for importing files from one activity to another
    /// </summary>
    public interface IProjectImporter
    {
        /// <summary>
        /// Import a page into a destination project from a source project
        /// </summary>
        /// <param name="options">Options for import</param>
        /// <returns>New page id</returns>
        int ImportPage(PageImportOptions options);


        /// <summary>
        /// Import activity
        /// </summary>
        /// <param name="options">Import options</param>
        /// <returns>Id of file that was imported to</returns>
        int ImportActivity(ActivityImportOptions options);
    }
}
