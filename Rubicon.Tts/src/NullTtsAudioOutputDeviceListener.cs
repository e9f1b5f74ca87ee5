/*
 * Device listener that watches nothing: starting, stopping and disposing do no work, so
 * subscribers to Added or Removed receive no device notifications.
 */
using System;
using Briteza.Tts;

namespace Rubicon.Tts
{
    public class NullTtsAudioOutputDeviceListener : ITtsAudioOutputDeviceListener
    {
        #region ITtsAudioOutputDeviceListener Implementation

        public event EventHandler<ITtsAudioOutputDevice> Added;
        public event EventHandler<ITtsAudioOutputDevice> Removed;

        public void Dispose()
        {
        }

        public void StartListening()
        {
        }

        public void StopListening()
        {
        }

        #endregion
    }
}
