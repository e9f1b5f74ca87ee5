/*
 * Sets up audio playback: a factory creates a streamer for one device and PCM format, and the
 * streamer receives audio through a delegate that hands out byte chunks and is told when the
 * stream completes.
 */
using System;

namespace Briteza.Tts
{
    public interface ITtsAudioStreamerFactory
    {
        System.Threading.Tasks.Task<ITtsAudioStreamer> FactoryStreamer(ITtsAudioOutputDeviceCollection audioDeviceCollection,
            string audioDeviceId, int channels, int sampleRate, int bitsPerSample);
    }

    public interface ITtsAudioStreamDelegate
    {
        /// <summary>
        /// Each call returns a status with the chunk; TtsAudioStreamStatus separates Data, Finished
        /// and Halted.
        /// </summary>
        TtsAudioStreamStatus TryGetData(out byte[] data);
        void StreamComplete();
    }

    public interface ITtsAudioStreamer : IDisposable
    {
        void Stream(ITtsAudioStreamDelegate ddelegate);
        void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag);
    }
}
