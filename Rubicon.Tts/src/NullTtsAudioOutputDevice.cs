/*
 * Placeholder output device with fixed values, so code that needs a device can run with no audio
 * hardware present.
 */
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NullTtsAudioOutputDevice : ITtsAudioOutputDevice
    {
        #region ITtsAudioOutputDevice Implementation

        public string DisplayName
        {
            get
            {
                return "NULL AUDIO DEVICE";
            }
        }

        public string Identifier
        {
            get
            {
                // A fixed constant, so every instance reports the same identifier.
                return "4c614e10-d0a2-48e9-af0d-810517e46a30";
            }
        }

        public byte[] Thumbnail
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reports not connected, even though lookups in the null collection return this device.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
