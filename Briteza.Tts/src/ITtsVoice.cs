/*
 * A disposable voice instance with adjustable rate, volume and boost. It speaks an ISpeakable on a
 * playback device and reports progress through a SpeechDelegate with a tag.
 */
using System;

namespace Briteza.Tts
{
    public interface ITtsVoice :
        IDisposable
    {
        TtsVoiceInfo Info { get; }

        float Rate { get; set; }
        float Volume { get; set; }

        bool CanBoost { get; }
        bool Boost { get; set; }

        bool IsSpeaking { get; }

        void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag);

        bool Halt();
    }
}
