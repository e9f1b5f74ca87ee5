/*
 * Exposes the text-to-speech service through a proxyable facade covering preview, voice lookup,
 * licensing flags, voice install and removal, and the speaking language. Preview, halt and lookup
 * calls check for a missing service and return false, null or an empty list. The other calls use
 * the service directly. Install progress from the service goes to VoiceInstallationProgress, which
 * raises the SendOperationProgress event created in the constructor.
 */
using PelteMex.Rubicon.Rubicon;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.TTS
{
    [RubiconObjectProxyable]
    public class TextToSpeechInterface
    {
        private ITextToSpeechService _textToSpeechService;

        public IRubiconEvent<TtsOperationProgress> SendOperationProgress { get; set; }

        public TextToSpeechInterface(ITextToSpeechService textToSpeechService)
        {
            _textToSpeechService = textToSpeechService;
            // The event is created here so that InstallVoice progress callbacks have an event to
            // raise.
            SendOperationProgress = RubiconEventBuilder.Instance.Create<TtsOperationProgress>();
        }

        public bool PreviewVoice(string speakingText, string voiceKey, int rate, int volume)
        {
            if (_textToSpeechService == null)
            {
                return false;
            }
            return _textToSpeechService.PreviewVoice(speakingText, voiceKey, rate, volume);
        }

        /// <summary>
        /// Returns true once the service has been asked to halt; any result from the service itself
        /// is not reported.
        /// </summary>
        public bool HaltPreview() {
            if (_textToSpeechService == null)
            {
                return false;
            }

            _textToSpeechService.HaltPreview();
            return true;
        }

        public RubiconVoiceInfo GetVoice(string voiceKey)
        {
            if (_textToSpeechService == null)
            {
                return null;
            }
            return _textToSpeechService.GetVoiceFromKey(voiceKey);
        }

        public List<RubiconVoiceInfo> GetVoiceList()
        {
            if (_textToSpeechService == null)
            {
                return new List<RubiconVoiceInfo>();
            }
            return _textToSpeechService.GetVoiceList();
        }

        public void SetAllowLicensedVoices(bool allowLicensedVoices)
        {
            _textToSpeechService.AllowLicensedVoices = allowLicensedVoices;
        }

        public bool GetAllowLicensedVoices()
        {
            return _textToSpeechService.AllowLicensedVoices;
        }

        public void VoiceInstallationProgress(TtsOperationProgress progress)
        {
            // The result of RaiseAsync is discarded rather than awaited.
            SendOperationProgress.RaiseAsync(progress);
        }

        public void InstallVoice(RubiconVoiceInfo installVoice, string voiceDataLocation)
        {
            // VoiceInstallationProgress is the callback that links the service's progress reports
            // to the SendOperationProgress event.
            _textToSpeechService.InstallVoice(installVoice, voiceDataLocation, VoiceInstallationProgress);
        }

        public async Task<bool> RemoveVoice(RubiconVoiceInfo voiceInfo)
        {
            // The service receives only the voice's composite VoiceKey, not the voice object.
            return await _textToSpeechService.RemoveVoice(voiceInfo.VoiceKey);
        }

        public bool CanInstallVoice()
        {
            return _textToSpeechService.CanInstallVoice();
        }

        public IReadOnlyList<string> GetLicensedEngineUids()
        {
            return _textToSpeechService.LicensedEngineUids;
        }

        public RubiconVoiceInfo GetDefaultVoice()
        {
            return _textToSpeechService.DefaultVoice;
        }

        public void SetSpeechLanguage(string language)
        {
            // Double quotes, backticks and single quotes are stripped before the value reaches the
            // service; for example, 'en-US' in single quotes becomes en-US.
            _textToSpeechService.SpeakingLanguage = language.Replace("\"", "").Replace("`", "").Replace("'", "");
        }
    }
}
