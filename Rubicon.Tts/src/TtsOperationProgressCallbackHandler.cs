/*
 * Turns engine progress reports for one voice into Rubicon progress records sent to an optional
 * callback.
 */
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class TtsOperationProgressCallbackHandler : ITtsOperationProgressCallback<bool>
    {
        PelteMex.Rubicon.TTS.TtsOperationProgressCallback _progressCallback;
        PelteMex.Rubicon.TTS.RubiconVoiceInfo _voiceInfo;

        public TtsOperationProgressCallbackHandler(
            PelteMex.Rubicon.TTS.RubiconVoiceInfo voiceInfo,
            PelteMex.Rubicon.TTS.TtsOperationProgressCallback progressCallback)
        {
            _voiceInfo = voiceInfo;
            _progressCallback = progressCallback;
        }

        #region ITtsOperationProgressCallback

        public float ProgressFrequencyRatio
        {
            get { return (0.1f); }
        }

        /// <summary>
        /// Completion, cancellation and errors are not forwarded, so the callback only ever gets
        /// records with Complete and Error false.
        /// </summary>
        public void OnOperationCompleted(
            bool wasCancelled,
            System.Exception error,
            bool returnObject)
        { /* do nothing */ }

        public void OnProgressChanged(
            long unitsReceived,
            long totalUnits)
        {
            // Progress is the received fraction, for example 250 of 1000 units gives 0.25; a
            // totalUnits of 0 gives NaN or infinity in float division. A null callback skips the
            // report.
            _progressCallback?.Invoke(new PelteMex.Rubicon.TTS.TtsOperationProgress()
                {
                    Progress = (float)unitsReceived / totalUnits,
                    Complete = false,
                    Error = false,
                    VoiceInfo = _voiceInfo
                }
            );
        }

        #endregion

    }
}
