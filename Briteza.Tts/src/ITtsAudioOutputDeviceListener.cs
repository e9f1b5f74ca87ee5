/*
 * Reports audio output devices being added or removed through events while listening is active;
 * instances must be disposed.
 */
using System;

namespace Briteza.Tts
{
    public interface ITtsAudioOutputDeviceListener : IDisposable
    {
        event EventHandler<ITtsAudioOutputDevice> Added;
        event EventHandler<ITtsAudioOutputDevice> Removed;

        void StartListening();
        void StopListening();
    }
}
