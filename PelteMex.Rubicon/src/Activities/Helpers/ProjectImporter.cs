/*
 * Copies content from another activity file into the project held by the injected MpsManager. Both
 * imports open the source read-only through IActivityLoader, then resolve a source record and a
 * destination project. They then call the destination project's Import with a fresh AtomDC built
 * on the text measurement service. A missing destination id means the root project. Wrong record
 * types raise InvalidOperationException, and a failed Import raises a plain Exception. The source
 * is released when the using block ends, which closes it only if the loader opened it.
 */
using System;
using PelteMex.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// This is to import from one project to folder of another
    /// </summary>
    public class ProjectImporter : IProjectImporter
    {
        private readonly IAppMngr _appMngr;
        private readonly MpsManager _manager;
        private readonly IActivityLoader _loader;
        private readonly ITextMeasurementService _textMeasurementService;

        public ProjectImporter(IAppMngr appMngr, MpsManager manager, IActivityLoader loader, ITextMeasurementService textMeasurementService)
        {
            _appMngr = appMngr;
            _manager = manager;
            _loader = loader;
            _textMeasurementService = textMeasurementService;
        }

        /// <summary>
        /// Import a page from another activity
        /// </summary>
        /// <param name="options">Import info</param>
        /// <returns>Id of imported page</returns>
        public int ImportPage(PageImportOptions options)
        {
            using (var srcProj = _loader.LoadProjectReadOnly(options.FromFileName))
            {
                // With no FromPageId, the source's first page is used, as found by
                // FindFirstPage(true).
                var page = (options.FromPageId == null)
                    ? srcProj.Value.FindFirstPage(true)
                    : srcProj.Value.GetRecord(options.FromPageId.Value);

                // GetRecord may return a record of any type, or null, so this one type test covers
                // both a wrong type and an unknown id; for null the message shows an empty type.
                if (!(page is MpsPage pg))
                {
                    throw new InvalidOperationException($"Source record {options.FromPageId} in file {options.FromFileName} is not a page - actual type {page?.ObjectTypeID}");
                }

                var projectRecord = (options.ToProjectId == null)
                    ? _manager.RootProject
                    : _manager.GetRecord(options.ToProjectId.Value);

                if (!(projectRecord is MpsProject prj))
                {
                    throw new InvalidOperationException($"Destination record {options.ToProjectId} in file {_manager.FullPath} is not a folder - actual type {projectRecord?.ObjectTypeID}");
                }

                var dc = new AtomDC(_textMeasurementService);
                // The new page keeps the source page's name unless NewPageName is given. The
                // source root project is passed along as well.
                var success = prj.Import(_appMngr, dc, pg, options.NewPageName ?? page.Name, out var newRecord, srcProj.Value.RootProject);
                if (!success)
                {
                    throw new Exception("Error importing project");
                }

                // Import hands back the copy through its out parameter, and the id returned is
                // that of the new record in this project, not the source id.
                return newRecord.RecordID;
            }
        }

        /// <summary>
        /// Import activity
        /// </summary>
        /// <param name="options">Import options</param>
        /// <returns>Id of file that was imported to</returns>
        public int ImportActivity(ActivityImportOptions options)
        {
            using (var srcProj = _loader.LoadProjectReadOnly(options.FromFileName))
            {
                var project = srcProj.Value.RootProject;

                if (!(project is MpsRootProject srcRoot))
                {
                    throw new InvalidOperationException($"Root record in file {options.FromFileName} is not a project - actual type {project?.ObjectTypeID}");
                }

                var projectRecord = (options.ToProjectId == null)
                    ? _manager.RootProject
                    : _manager.GetRecord(options.ToProjectId.Value);

                if (!(projectRecord is MpsProject destProject))
                {
                    throw new InvalidOperationException($"Destination record {options.ToProjectId} in file {_manager.FullPath} is not a folder - actual type {projectRecord?.ObjectTypeID}");
                }

                var dc = new AtomDC(_textMeasurementService);
                // Without NewActivityName, the source file name without its extension is used, so
                // "Lesson.bpf" becomes "Lesson". The root project is passed both as the record to
                // copy and as its own source root.
                var success = destProject.Import(_appMngr, dc, project, options.NewActivityName ?? System.IO.Path.GetFileNameWithoutExtension(project.Name), out var newRecord, srcRoot);
                if (!success)
                {
                    throw new Exception("Error importing project");
                }

                return newRecord.RecordID;
            }
        }
    }
}
