/*
 * Asynchronous lookup of an output device by identifier, plus a way to obtain a device listener.
 */
using System.Threading.Tasks;

namespace Briteza.Tts
{
    public interface ITtsAudioOutputDeviceCollection
    {
        Task<ITtsAudioOutputDevice> TryGetDevice(string identifier);
        ITtsAudioOutputDeviceListener GetDeviceListener();
    }
}
