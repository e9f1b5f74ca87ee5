using DataManager;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// This will handle changes to the project itself such as adding and removing pages
    /// </summary>
    public class ProjectRecordService : IProjectRecordService
    {
        private readonly IAppMngr _appMngr;
        private readonly MpsContext _projectContext;
        private readonly OpenPageManager _openPageManager;
        private readonly ITextMeasurementService _textMeasurementService;

        public ProjectRecordService(
            IAppMngr appMngr, 
            MpsContext projectContext, 
            OpenPageManager openPageManager,
            ITextMeasurementService textMeasurementService
            )
        {
            _projectContext = projectContext;
            _openPageManager = openPageManager;
            _appMngr = appMngr;
            _textMeasurementService = textMeasurementService;
        }

        /// <summary>
        /// Returns the new record's id, or -1 when no project has this id.
        /// </summary>
        public int DuplicateProject(int projectId)
        {
            var project = _projectContext.GetProject(projectId);
            if(project != null)
            {
                // The project's first parent must be an MpsProject; otherwise no copy is made.
                var parent = project.FirstParent as MpsProject;
                if (parent == null)
                    return -1;
                // The copy is named by appending " Copy", so duplicating "Unit 1" gives "Unit 1
                // Copy", with no uniqueness check.
                var name = project.Name + " Copy";
                var dc = new AtomDC(_textMeasurementService);
                parent.Duplicate(_appMngr, dc, project, name, out DataRecord newRecord);
                return newRecord.RecordID;
            }

            return -1;
        }
    }
}
