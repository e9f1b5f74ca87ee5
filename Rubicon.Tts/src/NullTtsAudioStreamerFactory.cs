/*
 * Creates null streamers so speech can run with no audio output.
 */
using System.Threading.Tasks;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NullTtsAudioStreamerFactory : ITtsAudioStreamerFactory
    {
        #region ITtsAudioStreamerFactory Implementation

        /// <summary>
        /// The device collection, device id and audio format arguments are all ignored.
        /// </summary>
        public Task<ITtsAudioStreamer> FactoryStreamer(ITtsAudioOutputDeviceCollection audioDeviceCollection,
            string audioDeviceId, int channels, int sampleRate, int bitsPerSample)
        {
            return Task.FromResult<ITtsAudioStreamer>(new NullTtsAudioStreamer());
        }

        #endregion
    }
}
