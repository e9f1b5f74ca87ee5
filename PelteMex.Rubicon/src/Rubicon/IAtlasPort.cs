using PelteMex.AppManager;
using ProjectSys;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Describes an object that can communicate with MstAtlasPort, and vice versa.
    /// </summary>
    public interface IAtlasPort
    {
        /// <summary>
        /// Begins the conversion of the given Bli or IBdl file. This method is asynchronous,
        /// and this method will return immediately, but other events will be fired to indicate when progress
        /// is incurred in the conversion or when it is complete.
        /// </summary>
        /// <param name="file">File to convert (.bli or .idbl).</param>
        /// <param name="appManager">Application manager used during the conversion.</param>
        /// <param name="parentProject">Project that is the parent of the file to convert.</param>
        /// <param name="onProgress">Event handler to register for Activity Progress events. From this event, you can gather
        /// information on how a conversion is doing.</param>
        /// <param name="onComplete">Event handler to register for Activity Complete events. This event is fired when
        /// the activity is complete. Unregister from this event after you receive it.</param>
        void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete);


        /// <summary>
        /// Returns a reference to the active WarningKey collection for the AtlasPort instance.
        /// </summary>
        List<string> GetWarningKeys();

        /// <summary>
        /// Convenience method for returning a list of boards to present to the user.
        /// </summary>
        List<string> ListBoards(string file);

        /// <summary>
        /// Tells AtlasPort to stop at the next possible moment.
        /// </summary>
        void Cancel();
    }
}
