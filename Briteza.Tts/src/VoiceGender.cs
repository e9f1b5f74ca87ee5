/*
 * Voice gender values; a default-initialized value is Female, not Unknown.
 */
namespace Briteza.Tts
{
    public enum VoiceGender
    {
        Female,
        Male,
		Unknown,
    }
}
