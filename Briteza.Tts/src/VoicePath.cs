/*
 * Pairs a voice location with its type. The setters are private, so values come only from a
 * constructor; the parameterless one gives an empty path of type General.
 */
namespace Briteza.Tts
{
    public class VoicePath
    {
        public VoicePath()
        {
            Path = string.Empty;
            Type = VoicePathType.General;
        }

        public VoicePath( string path, VoicePathType type )
        {
            Path = path;
            Type = type;
        }

        public string Path { get; private set; }
        public VoicePathType Type { get; private set; }
    }
}
