/*
 * Project cache for template files that also keeps a second folder tree holding only single-page
 * templates, built alongside the normal tree on every rebuild.
 */
namespace PelteMex.AtlasCore.NetStandard.LWData
{
    public class TemplateCache : ProjectCache
    {
        private DataManager.DataFolder _pageTmplRootFolder;
        private DataManager.DataFolder _pageTmplAllFolder;

        public DataManager.DataFolder PageTemplateRoot
        {
            get { return _pageTmplRootFolder; }
        }

        public DataManager.DataFolder PageTemplateAll
        {
            get { return _pageTmplAllFolder; }
        }

        public TemplateCache(string[] projectDirs, bool registerForSearch, bool async)
            : base(ProjectSys.ProjectFileType.ProjectTemplate, projectDirs, registerForSearch, async)
        {
        }

        protected override bool Rebuild()
        {
            // The page-template folders are replaced before the base scan calls AddProject, even
            // when the base then returns false.
            _pageTmplRootFolder = new DataManager.DataFolder("Page Template Root");
            _pageTmplAllFolder = new DataManager.DataFolder("All Page Templates");

            return base.Rebuild();
        }

        protected override void AddProject(ProjectCacheRecord projRec, int numPages)
        {
            // Sample files are flagged by their file type.
            if (PelteMex.Core.FileExtensionManager.IsFileType(PelteMex.Core.FileType.TmplSample, projRec.Name))
            {
                projRec.IsSample = true;
            }

            base.AddProject(projRec, numPages);
            // Only templates with exactly one page also go into the page-template tree, placed by
            // category as in the main tree.
            if (numPages != 1)
                return;

            AddProject(projRec, _pageTmplAllFolder, _pageTmplRootFolder);
        }

        protected override string GetProjectExtension()
        {
            return ".b?tf";
        }
    }
}
