/*
 * Device collection with no real hardware behind it: the listener it gives reports no changes, and
 * every lookup returns a placeholder device.
 */
using System.Threading.Tasks;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NullAudioOutputDeviceCollection : ITtsAudioOutputDeviceCollection
    {
        #region ITtsAudioOutputDeviceCollection Implementation

        public ITtsAudioOutputDeviceListener GetDeviceListener()
        {
            return new NullTtsAudioOutputDeviceListener();
        }

        /// <summary>
        /// The identifier is ignored, and the task is already complete and holds a new placeholder
        /// device each time.
        /// </summary>
        public Task<ITtsAudioOutputDevice> TryGetDevice(string identifier)
        {
            return Task.FromResult<ITtsAudioOutputDevice>(new NullTtsAudioOutputDevice());
        }

        #endregion
    }
}
