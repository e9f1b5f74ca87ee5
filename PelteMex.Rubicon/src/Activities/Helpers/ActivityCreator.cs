/*
 * Creates a new activity file on disk and returns an ActivityManager with it loaded in design
 * mode. CreateActivity fixes up the file extension, refuses a file that already exists, and asks
 * MpsManager to create the project, optionally from a source file. It then loads the project
 * through a fresh manager from the injected factory. It can add a first page with an optional
 * background colour, and it always sets the root project's content type to Print before saving.
 */
using System;
using System.IO;
using Common.NetStandard.RubiconInterface;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Themes;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    public class ActivityCreator : IActivityCreator
    {
        private readonly IAppMngr _appMngr;
        private readonly Func<ActivityManager> _activityManagerFactory;

        public ActivityCreator(
            IAppMngr appMngr,
            Func<ActivityManager> activityManagerFactory)
        {
            _appMngr = appMngr;
            _activityManagerFactory = activityManagerFactory;
        }

        public ActivityManager CreateActivity(CreateActivityInfo activityInfo)
        {
            var filename = activityInfo.TempFile;
            var extension = Path.GetExtension(filename);

            var defaultExtension = FileExtensionManager.GetDefaultExtension(GetFileType(activityInfo.Type));
            // The default extension for the project type is appended unless the name already ends
            // in it, compared ignoring case. A TempFile of "draft.tmp" whose type has a different
            // default becomes "draft.tmp" followed by that extension; ".tmp" is not replaced.
            if (string.IsNullOrEmpty(extension) || !string.Equals(extension, defaultExtension, StringComparison.OrdinalIgnoreCase))
                filename = $"{filename}{defaultExtension}";

            // The check runs after the extension is added, so it tests the name that will actually
            // be written.
            if (File.Exists(filename))
                throw new TranslatableException("newActivity.fileExists", new { filename }, $"Filename {filename} already exists");

            var fileProj = MpsManager.CreateProjecManager(new NewProjectData
            {
                DestFilename = filename,
                SrcFilename = activityInfo.FromFileName,
                Type = activityInfo.Type
            });

            if (fileProj == null)
                throw new TranslatableException("newActivity.errorCreatingFile", new { filename }, $"Error creating {filename}");

            // Each call gets its own manager from the factory, and that instance is what the
            // caller receives.
            var manager = _activityManagerFactory();
            manager.LoadActivityFromManager(fileProj, ApplicationMode.DesignMode);
            
            if (activityInfo.CreateNewPage)
            {
                var pageId = manager.AddPage(activityInfo.NewPageName, activityInfo.Size.Width, activityInfo.Size.Height);
                // AddPage can return null; then no colour is applied and creation still carries on
                // to the content-type step.
                if (pageId != null)
                {
                    if (activityInfo.BackgroundColor != null)
                    {
                        var pg = manager.OpenPageInternal(pageId.Value);
                        pg.BgColor = new ThemeColorRef(activityInfo.BackgroundColor.Value);
                        pg.Save();
                    }
                }
            }

            fileProj.RootProject.Properties[ContentPropertyList.Type.ContentType] = "Print";
            fileProj.RootProject.Save();
            return manager;
        }

        private string DefaultPath(ProjectFileType projectType)
        {
            if (projectType == ProjectFileType.Activity)
                return _appMngr.AppUI.AppStrings[17];

            return _appMngr.AppUI.AppStrings[16];
        }

        /// <summary>
        /// Activity and Assessment map to their own file types; every other project type falls back
        /// to Item.
        /// </summary>
        public static FileType GetFileType(ProjectFileType projType)
        {
            if (projType == ProjectFileType.Activity)
                return FileType.Activity;
            if (projType == ProjectFileType.Assessment)
                return FileType.Assessment;

            return FileType.Item;
        }
    }
}
