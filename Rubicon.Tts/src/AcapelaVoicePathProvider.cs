/*
 * Builds the two voice folders the Acapela engine is told to search: an embedded voices folder
 * under the engine path and an installable voices folder under the data path. The installable
 * folder is created on disk if missing, but only when enumeration reaches it.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.Tts;

namespace Rubicon.Tts
{
    /// <summary>
    /// Both roots come from the constructor, and GetVoicesPath turns each into its voices folder.
    /// </summary>
    public class AcapelaVoicePathProvider : ITtsVoicePathProvider
    {
        private string _embeddedVoicePath = string.Empty;
        private string _voiceDataPath = string.Empty;

        public AcapelaVoicePathProvider(string embeddedVoicePath, string voiceDataPath)
        {
            _embeddedVoicePath = embeddedVoicePath;
            _voiceDataPath = voiceDataPath;
        }

        /// <summary>
        /// Iterator: nothing runs until the caller enumerates, so the directory check and Create
        /// happen lazily and only if the caller asks past the first item. The embedded path is
        /// returned whether or not it exists.
        /// </summary>
        public IEnumerable<VoicePath> GetVoicePaths()
        {
            string embeddedVoicePath = GetVoicesPath(_embeddedVoicePath);
            DirectoryInfo installableVoicePath = new DirectoryInfo(GetVoicesPath(_voiceDataPath));

            yield return new VoicePath(embeddedVoicePath, VoicePathType.Embedded);

            if (!installableVoicePath.Exists)
            {
                installableVoicePath.Create();
            }

            yield return new VoicePath(installableVoicePath.FullName, VoicePathType.Installable);
        }

        #region Internal Properties

        /// <summary>
        /// Shared by both roots, so an override changes the embedded and the installable folder
        /// alike; for example "/app" becomes "/app/Acapela/voices".
        /// </summary>
        protected virtual string GetVoicesPath(string voiceEnginePath)
        {
            return Path.Combine(voiceEnginePath, "Acapela", "voices");
        }

        #endregion
    }
}
