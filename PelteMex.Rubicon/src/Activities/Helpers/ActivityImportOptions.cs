namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Options required for importing a new activity
    /// </summary>
    public class ActivityImportOptions
    {
        /// <summary>
        /// Full filepath of activity to be imported
        /// </summary>
        public string FromFileName { get; set; }
        /// <summary>
        /// Name of new Activity to be imported
        /// </summary>
        public string NewActivityName { get; set; }
        /// <summary>
        /// Id of the project to import the activity to
        /// </summary>
        public int? ToProjectId { get; set; }
    }
}
