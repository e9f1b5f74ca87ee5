/*
 * Read-only description of an audio output device: display name, identifier, thumbnail bytes and
 * connection state.
 */
namespace Briteza.Tts
{
    public interface ITtsAudioOutputDevice
    {
        string DisplayName { get; }
        string Identifier { get; }
        byte[] Thumbnail { get; }
        bool IsConnected { get; }
    }
}
