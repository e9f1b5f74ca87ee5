using Briteza.Tts;
using Briteza.Tts.Nuance;
using Briteza.Tts.Nuance.Interop;

namespace Rubicon.Tts
{
    /// <summary>
    /// The app's speech engine: the native engine it is given, with the app's voice paths, audio
    /// devices, streamers, threads and logger.
    /// </summary>
    public class AppNuanceEngine : NuanceEngine
    {
        public AppNuanceEngine(
            ITtsLogger logger,
            ITtsVoicePathProvider voicePathProvider,
            ITtsAudioOutputDeviceCollection audioDeviceCollection,
            ITtsAudioStreamerFactory audioStreamerFactory,
            ITtsThreadFactory threadFactory,
            INativeMethods nativeMethods)
            : base(logger, voicePathProvider, audioDeviceCollection, audioStreamerFactory, threadFactory, nativeMethods)
        {
        }
    }
}
