/*
 * Minimal log sink taking one message string per call.
 */
namespace Briteza.Tts
{
    public interface ITtsLogger
    {
        void Log(string message);
    }
}
