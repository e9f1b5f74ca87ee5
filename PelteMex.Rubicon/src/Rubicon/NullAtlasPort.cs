using PelteMex.AppManager;
using ProjectSys;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Null implementation of IAtlasPort. Use this when the concrete implementation cannot be registered
    /// in the AtlasPortFactory on platforms that do not require it.
    /// </summary>
    public class NullAtlasPort : IAtlasPort
    {
        /// <summary>
        /// Every member throws NotImplementedException, so callers must not reach any of them on
        /// platforms that use this implementation.
        /// </summary>
        public void ConvertActivity(string file, IAppMngr appManager, MpsProject parentProject, ConvertActivityProgressHandler onProgress, ConvertActivityCompletionHandler onComplete)
        {
            throw new NotImplementedException("AtlasPort.ConvertActivity() was called on a platform that does not support activity conversion.");
        }

        public List<string> GetWarningKeys()
        {
            throw new NotImplementedException("AtlasPort.GetWarningKeys() was called on a platform that does not support activity conversion.");
        }

        public List<string> ListBoards(string file)
        {
            throw new NotImplementedException("AtlasPort.ListBoards() was called on a platform that does not support activity conversion.");
        }

        /// <summary>
        /// Cancel throws as well, so shutdown code cannot call it unconditionally.
        /// </summary>
        public void Cancel()
        {
            throw new NotImplementedException("AtlasPort.Cancel() was called on a platform that does not support activity conversion.");
        }
	}
}
