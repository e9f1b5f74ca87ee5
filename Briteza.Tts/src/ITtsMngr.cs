using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    /// <summary>
    /// Entry point for all TTS operations.
    /// </summary>
    public interface ITtsMngr
    {
        /// <summary>
        /// Occurs after a voice is installed successfully.
        /// </summary>
        event EventHandler<TtsVoiceInfo> VoiceInstalled;

        /// <summary>
        /// Occurs after a voice is uninstalled successfully.
        /// </summary>
        event EventHandler<TtsVoiceInfo> VoiceUninstalled;

        /// <summary>
        /// The bool reports whether the engine was added or removed.
        /// </summary>
        bool RegisterEngine(ITtsEngine engine);

        bool UnregisterEngine(ITtsEngine engine);

        /// <summary>
        /// Looks an engine up by the uid held in its TtsEngineInfo.
        /// </summary>
        ITtsEngine GetEngine(string engineUid);

        IReadOnlyList<TtsEngineInfo> GetEngines();

        /// <summary>
        /// Collects voices from all registered engines.
        /// </summary>
        Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// When findClosetIfNoDirectMatch is true and no voice matches exactly, the nearest voice
        /// is returned instead.
        /// </summary>
        Task<TtsVoiceInfo> GetVoiceAsync(TtsVoiceInfo requestedInfo, bool findClosetIfNoDirectMatch, CancellationToken cancellationToken);

        /// <summary>
        /// Picks the candidate closest to matchInfo, which need not be an exact match.
        /// </summary>
        TtsVoiceInfo FindBestMatchingVoice(TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices);

        string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);

        /// <summary>
        /// Create an instance of a voice that can be used to speak text.
        /// </summary>
        /// <param name="voiceInfo">information about the voice</param>
        ITtsVoice FactoryVoice(TtsVoiceInfo voiceInfo);

        bool CanUninstallVoice(TtsVoiceInfo voiceInfo);

        /// <summary>
        /// engineUid picks which registered engine installs the voice data; VoiceInstalled is
        /// raised after a successful install.
        /// </summary>
        Task<TtsVoiceInfo> InstallVoiceAsync(string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);

        /// <summary>
        /// VoiceUninstalled is raised after a successful uninstall.
        /// </summary>
        Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);
    }
}
