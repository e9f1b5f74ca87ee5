using Common.NetStandard;
using PelteMex.AppManager;
using PelteMex.Rubicon.Exceptions;
using PelteMex.Rubicon.Rubicon;
using ProjectSys;

// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Class used for loading project files
    /// </summary>
    public interface IActivityLoader
    {
        /// <summary>
        /// Load a project in read only mode, should be discarded after loading
        /// </summary>
        /// <param name="filename">Full path of project to load</param>
        /// <returns>A read only mps in a disposer</returns>
        /// <exception cref="ActivityOpenException">Activity could not be loaded</exception>
        Disposer<MpsManager> LoadProjectPropertiesReadOnly(string filename);

        /// <summary>
        /// Load a project in read only mode, should be discarded after loading
        /// </summary>
        /// <param name="filename">Full path of project to load</param>
        /// <returns>A read only mps in a disposer</returns>
        /// <exception cref="ActivityOpenException">Activity could not be loaded</exception>
        Disposer<MpsManager> LoadProjectReadOnly(string filename);
    }
}
