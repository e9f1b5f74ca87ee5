/*
 * Builds the two folders the Nuance engine searches: an engine folder under the engine path, which
 * is marked embedded, and a voices folder under the data path, which is marked installable and
 * created if missing.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.Tts;

namespace Rubicon.Tts
{
    /// <summary>
    /// The engine path and the data path are set once in the constructor.
    /// </summary>
    public class NuanceVoicePathProvider : ITtsVoicePathProvider
    {
        private string _voiceEnginePath = string.Empty;
        private string _voiceDataPath = string.Empty;

        public NuanceVoicePathProvider(string voiceEnginePath, string voiceDataPath)
        {
            _voiceEnginePath = voiceEnginePath;
            _voiceDataPath = voiceDataPath;
        }

        /// <summary>
        /// Iterator: the folder check and Create run only when the caller enumerates past the first
        /// item. The embedded path is not checked for existence.
        /// </summary>
        public IEnumerable<VoicePath> GetVoicePaths()
        {
            string embeddedVoicePath = GetEnginePath(_voiceEnginePath);
            // Unlike the embedded path, this one does not go through GetEnginePath, so an override
            // does not move it.
            DirectoryInfo installableVoicePath = new DirectoryInfo(Path.Combine(_voiceDataPath, "Nuance", "voices"));

            yield return new VoicePath(embeddedVoicePath, VoicePathType.Embedded);

            if (!installableVoicePath.Exists)
            {
                installableVoicePath.Create();
            }

            yield return new VoicePath(installableVoicePath.FullName, VoicePathType.Installable);
        }

        #region Internal Properties

        /// <summary>
        /// For example, "/opt/tts" becomes "/opt/tts/Nuance/engine".
        /// </summary>
        protected virtual string GetEnginePath(string voiceEnginePath)
        {
            return Path.Combine(voiceEnginePath, "Nuance", "engine");
        }

        #endregion
    }
}
