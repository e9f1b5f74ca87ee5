using DataManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// This will handle changes to the project itself such as adding and removing pages
    /// </summary>
    public class PageRecordService : IPageRecordService
    {
        private readonly MpsContext _projectContext;
        private readonly OpenPageManager _openPageManager;

        public PageRecordService(MpsContext projectContext, OpenPageManager openPageManager)
        {
            _projectContext = projectContext;
            _openPageManager = openPageManager;
        }
        
        public Page AddPage(MainWindow mainWindow, string name, int width, int height)
        {
            // The name is made unique within the root project, and the new page goes after its
            // last page.
            name = _projectContext.RootProject.GenerateUniqueName(name);
            var fP = _projectContext.RootProject.LastPage();
            var newPageInfo = new NewPageProps(_projectContext.RootProject, fP, name, new System.Drawing.Size(width, height));
            return Page.NewPage(mainWindow, newPageInfo, (Page)null);
        }

        public bool DeletePage(int pageId)
        {
            var page = _projectContext.GetPage(pageId);
            if (page != null)
            {
                // Folder references are dropped and child records walked before committing, so the
                // media manager commits the reduced references before the page itself is deleted.
                ShutdownRecord(page);
                RecursiveValidateDelete(page);
                _projectContext.MediaManager.CommitReferences();
                page.Delete();
            }

            // False only when no page has this id.
            return page != null;
        }

        /// <summary>
        /// Unlike DeletePage, the project record itself is not passed to ShutdownRecord; only its
        /// contents are.
        /// </summary>
        public void RemoveProject(int projectId)
        {
            var project = _projectContext.GetProject(projectId);
            if (project != null)
            {
                RecursiveValidateDelete(project);
                _projectContext.MediaManager.CommitReferences();
                project.Delete();
            }
        }

        public Page DuplicatePage(MainWindow mainWindow, int pageId, string name)
        {
            // An already open page is used in preference to reopening it from the record.
            var page = _openPageManager.FindOpenPage(pageId);
            page = page ?? Page.OpenPage(mainWindow, _projectContext.GetPage(pageId));
            
            if (page == null)
                return null;

            // The copy goes into the same parent as the source, with a name unique within that
            // parent.
            var parentProject = _projectContext.GetProject(page.PageRecord.FirstParent.RecordID);
            name = parentProject.GenerateUniqueName(name);
            var pageProps = new NewPageProps(parentProject, page.PageRecord, name, new System.Drawing.Size());
            return Page.NewPage(mainWindow, pageProps, page);
        }

        /// <summary>
        /// Make sure any references with an object get cleared out
        /// Used to be called invalidate and removed record so if there is an old name for a function it is probably this
        /// </summary>
        /// <param name="record"></param>
        private void ShutdownRecord(DataRecord record)
        {
            if (record is MpsFolder folder)
            {
                _projectContext.MediaManager.RemoveReferenceBranch(folder.GetRefPath());
            }
        }

        /// <summary>
        /// Will find things with only one reference in the reference manager and delete them
        /// </summary>
        /// <param name="folder"></param>
        private void RecursiveValidateDelete(DataFolder folder)
        {
            // Depth first: every descendant is shut down before its folder is finished.
            foreach (var record in folder)
            {
                ShutdownRecord(record);
                if (record.RecordType == DataRecordType.Folder ||
                    record.RecordType == DataRecordType.Project)
                {
                    RecursiveValidateDelete((DataFolder) record);
                }
            }
        }
    }
}
