/*
 * Wraps plain text and a locale as speakable content, builds an SSML speak document from them on
 * first request and caches it.
 */
using System;
using System.Xml.Linq;

namespace Briteza.Tts
{
    public class SpeakableText : ISpeakable
    {
        /// <summary>
        /// Built once on first access; Text and the locale never change, so the cached string stays
        /// valid.
        /// </summary>
        public string Ssml => _ssml ?? (_ssml = CreateSsml());
        public string Text { get; }

        public System.Tuple<int, int> GetRangeInTextForSsmlMarker( string marker )
        {
            // Ignores marker and always spans the whole text: offset 0, length Text.Length.
            return new Tuple<int, int>( 0, Text.Length );
        }

        public SpeakableText( string text, string locale )
        {
            // An empty locale is rejected too, with ArgumentNullException.
            if (string.IsNullOrEmpty( locale ))
            {
                throw new ArgumentNullException( "locale" );
            }

            Text = text;
            this._locale = locale;
        }

        private string CreateSsml()
        {
            XNamespace synthesisNs = "http://www.w3.org/2001/10/synthesis";
            XNamespace xmlns = "http://www.w3.org/XML/1998/namespace";


            // XElement escapes the text, so a "<" in Text becomes "&lt;" in the SSML.
            var speakElement = new XElement( synthesisNs + "speak", Text );
            speakElement.Add( new XAttribute( "version", "1.0" ) );
            // Writes xml:lang with the locale, for example xml:lang="en-US".
            speakElement.Add( new XAttribute( xmlns + "lang", _locale ) );
            return speakElement.ToString();
        }

        private readonly string _locale;
        private string _ssml;
    }
}
