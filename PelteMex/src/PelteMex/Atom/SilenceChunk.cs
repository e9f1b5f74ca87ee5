/*
 * Represents a pause of a given number of milliseconds inside a line. It adds no plain text. In
 * marked-up and speaking text it becomes the silence markup code, optionally preceded by format
 * markup. Setting Milliseconds also rebuilds a bracketed pause label.
 */
using PelteMex.Core;

namespace PelteMex.Atom
{
    public class SilenceChunk : ContentChunk
    {
        private int _msecs; // length of silence in milliseconds
        private string _text;// just for GetText

        public int Milliseconds
        {
            get { return _msecs; }
            set 
            { 
                _msecs = value;
                // Example: 1500 gives "1.5s)]", and the label becomes "[Pause(1.5s)]". The number
                // format follows the current culture.
                string sz = string.Format("{0:0.0}s)]", (double)value / 1000);
                _text = "[Pause(" + sz;
            }
        }

        public static string EncodeMarkup(int msecs)
        {
            return "{:silence=" + msecs + "}";
        }

        public SilenceChunk(TextLine line, TextFormatting format, SpeechStyle style, int msecs)
            : base(line, format, style)
        {
            Milliseconds = msecs;
        }

        public override ContentChunk DeepCopyOf()
        {
            return new SilenceChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle), _msecs);
        }

        public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
        {
            string sz = "";

            if (includeFormatting)
            {
                sz += _format.GetMarkup(prevFormat);
            }

            sz += EncodeMarkup(_msecs);

            return sz;
        }

        public override string GetText(int pos1, int pos2)
        {
            // Empty plain text means the pause adds nothing to searched or copied text.
            return "";
        }

        public override string GetSpeakingText(int pos1, int pos2)
        {
            return EncodeMarkup(_msecs);
        }
    }
}
