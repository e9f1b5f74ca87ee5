/*
 * Describes one speech engine: it exposes its info, lists its voices asynchronously, creates voice
 * instances from voice info, and installs voices from a data location, using a zip service and
 * progress callback that receives a bool. It also reports whether a voice can be uninstalled and
 * uninstalls it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    public interface ITtsEngine
    {
        TtsEngineInfo Info { get; }

        Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);

        ITtsVoice FactoryVoice(TtsVoiceInfo info);

        Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService,
            ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);

        bool CanUninstallVoice(TtsVoiceInfo voiceInfo);

        Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);

        string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);
    }
}
