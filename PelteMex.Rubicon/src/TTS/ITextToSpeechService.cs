/*
 * Controls text-to-speech: initialization, voice listing, installation and removal, speaking with
 * a SpeechDelegate callback, and pause, resume, halt and suspend controls. Main speech and audio
 * cues each keep their own voice, rate and volume settings, and a voice preview has its own start
 * and stop calls.
 */
using System.Collections.Generic;
using Briteza.Tts;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.TTS
{
    public interface ITextToSpeechService
    {
        Task InitializeTtsService();

        bool AllowLicensedVoices { get; set; }

        string SpeakingLanguage { get; set; }

        RubiconVoiceInfo DefaultVoice { get; }

        string AudioCueVoice { get; set; }

        int AudioCueRate { get; set; }

        int AudioCueVolume { get; set; }

        string TextToSpeechVoice { get; set; }

        int TextToSpeechRate { get; set; }

        int TextToSpeechVolume { get; set; }

        /// <summary>
        /// The delegate is handed over with each utterance, so each call can receive its own
        /// progress callbacks.
        /// </summary>
        void Speak(string text, SpeechDelegate speechDelegate);

        void SpeakAudioCue(string text, SpeechDelegate speechDelegate);

        void Halt();

        void Pause();

        void Resume();

        bool CanInstallVoice();

        IReadOnlyList<string> LicensedEngineUids { get; }

        /// <summary>
        /// Takes an explicit voice key, rate and volume and returns a bool; HaltPreview is the
        /// paired stop call.
        /// </summary>
        bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume);

        void HaltPreview();

        RubiconVoiceInfo GetVoiceFromKey(string voiceKey);

        List<RubiconVoiceInfo> GetVoiceList();

        /// <summary>
        /// Reports progress through the callback while installing from voiceDataLocation, and
        /// completes with a RubiconVoiceInfo.
        /// </summary>
        Task<RubiconVoiceInfo> InstallVoice(RubiconVoiceInfo installVoice, string voiceDataLocation, TtsOperationProgressCallback progressCallback);

        Task<bool> RemoveVoice(string voiceKey);

        void SuspendService();

        void ResumeService();
    }
}
