/*
 * Binds a speakable item to a delegate and a tag, so progress events can be reported together with
 * the item's text.
 */
namespace Briteza.Tts
{
    public class SpeechCallback
    {
        public ISpeakable Speakable { get; }
        public SpeechDelegate SpeechDelegate { get; set; }
        public object Tag { get; set; }
        public string Text => Speakable?.Text;

        public SpeechCallback( ISpeakable speakable, SpeechDelegate speechDelegate, object tag )
        {
            Speakable = speakable;
            this.SpeechDelegate = speechDelegate;
            Tag = tag;
        }

        public void Invoke( ReadTextEvent readTextEvent )
        {
            // Passes the speakable's text, the event and the tag. Does nothing when no delegate is
            // set.
            SpeechDelegate?.Invoke( Text, readTextEvent, Tag );
        }
    }
}
