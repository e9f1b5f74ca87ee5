/*
 * Callback signature receiving spoken text, a ReadTextEvent and a caller-supplied tag.
 */
namespace Briteza.Tts
{
    public delegate void SpeechDelegate(string speechText, ReadTextEvent readTextEvent, object tag);
}
