using PelteMex.Atom;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Handles changes to a project such as deleting and adding pages
    /// </summary>
    public interface IPageRecordService
    {
        /// <summary>
        /// Names are made unique within the project before the page is created.
        /// </summary>
        Page AddPage(MainWindow mainWindow, string name, int width, int height);
        /// <summary>
        /// Returns null when the source page cannot be opened.
        /// </summary>
        Page DuplicatePage(MainWindow mainWindow, int pageId, string name);
        
        /// <summary>
        /// Delete a page based on its id
        /// </summary>
        /// <param name="pageId">Id of Delete as valid page in project</param>
        /// <returns>False for failure to even find a page to delete with a given id</returns>
        bool DeletePage(int pageId);

        /// <summary>
        /// Silently does nothing when no project has this id.
        /// </summary>
        void RemoveProject(int projectId);
    }
}
