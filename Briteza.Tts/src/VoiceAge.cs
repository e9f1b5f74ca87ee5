/*
 * Age bands of a voice; a default-initialized value is Child, not Unknown.
 */
namespace Briteza.Tts
{
	public enum VoiceAge
    {
        Child,
        Teen,
        Adult,
        Senior,
		Unknown,
    }
}
