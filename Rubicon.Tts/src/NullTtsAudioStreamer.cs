/*
 * Streamer that plays nothing: each Stream call ends at once with no audio sent.
 */
using System;
using Briteza.Tts;

namespace Rubicon.Tts
{
    class NullTtsAudioStreamer : ITtsAudioStreamer
    {
        #region ITtsAudioStreamer Implementation

        /// <summary>
        /// The marker is dropped, so its callback is never invoked.
        /// </summary>
        public void AddTimelineMarker(System.TimeSpan mark, Action<object> callback, object tag)
        {
        }

        public void Dispose()
        {
        }

        public void Stream(ITtsAudioStreamDelegate ddelegate)
        {
            // Completion is signalled synchronously inside Stream, before it returns.
            ddelegate.StreamComplete();
        }
        #endregion
    }
}
