namespace Briteza.Tts.Nuance
{
}
