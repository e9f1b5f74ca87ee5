// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Handles changes to a project such as deleting and adding pages
    /// </summary>
    public interface IProjectRecordService
    {
        /// <summary>
        /// Returns the new copy's record id, or -1 when no project has this id.
        /// </summary>
        int DuplicateProject(int projectId);
    }
}
