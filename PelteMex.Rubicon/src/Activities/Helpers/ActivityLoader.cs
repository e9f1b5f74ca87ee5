/*
 * Opens activity files read-only for inspection, reusing a project that an application window
 * already has open when its path matches. Each result comes wrapped in a Disposer whose action
 * closes only the managers this class opened itself.
 */
using System;
using System.Linq;
using Common.NetStandard;
using PelteMex.AppManager;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Exceptions;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    public class ActivityLoader : IActivityLoader
    {
        private readonly IAppMngr _appMngr;

        public ActivityLoader(IAppMngr appMngr)
        {
            _appMngr = appMngr;
        }

        public Disposer<MpsManager> LoadProjectPropertiesReadOnly(string filename)
        {
            var existingProject = FindOpenActivity(filename);
            // An already open project comes back with a no-op disposer, so disposing the result
            // does not close a window's live project.
            if (existingProject != null)
                return new Disposer<MpsManager>(existingProject, _ => { });
            
            var mpsManager = new MpsManager();
            if (mpsManager.OpenForProjectPropertiesReadOnly(filename))
                return new Disposer<MpsManager>(mpsManager, m => m.Close());

            throw new ActivityOpenException($"Error loading file {filename}");
        }

        public Disposer<MpsManager> LoadProjectReadOnly(string filename)
        {
            var existingProject = FindOpenActivity(filename);
            if (existingProject != null)
                return new Disposer<MpsManager>(existingProject, _ => { });

            var mpsManager = new MpsManager();
            if (mpsManager.OpenReadOnly(filename))
                return new Disposer<MpsManager>(mpsManager, m => m.Close());

            throw new ActivityOpenException($"Error loading file {filename}");
        }

        private MpsManager FindOpenActivity(string filename)
        {
            // Windows that are not a MainWindowHostBase, or that have no manager, give null and
            // never match. Paths are compared ignoring case under the current culture.
            return _appMngr.AppUI.OpenWindows.Select(f => (f as MainWindowHostBase)?.ProjectManager)
                .FirstOrDefault(f => string.Equals(f?.FullPath, filename, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
