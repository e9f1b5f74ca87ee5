namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Options required for importing a new page
    /// </summary>
    public class PageImportOptions
    {
        /// <summary>
        /// Full filepath of activity to be imported
        /// </summary>
        public string FromFileName { get; set; }
        /// <summary>
        /// Id of Page to be imported
        /// </summary>
        public int? FromPageId { get; set; }
        /// <summary>
        /// Id of Project Folder to import to
        /// </summary>
        public int? ToProjectId { get; set; }
        /// <summary>
        /// New name of Page after import
        /// </summary>
        public string NewPageName { get; set; }
    }
}
