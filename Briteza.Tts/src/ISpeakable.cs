/*
 * Contract for content that exposes both SSML markup and plain text, and maps an SSML marker to a
 * text range.
 */
using System;

namespace Briteza.Tts
{
    public interface ISpeakable
    {
        string Ssml { get; }
        string Text { get; }

        Tuple<int, int> GetRangeInTextForSsmlMarker( string marker );
    }
}
