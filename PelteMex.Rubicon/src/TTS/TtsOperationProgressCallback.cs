/*
 * Declares the progress callback signature that InstallVoice accepts.
 */
namespace PelteMex.Rubicon.TTS
{
    public delegate void TtsOperationProgressCallback(TtsOperationProgress progress);
}
