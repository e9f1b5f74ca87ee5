/*
 * Speaks either a string or a MyPromptBuilder through the shared ITextToSpeechService, choosing
 * the cue or normal speaking call by IsAudioCue. A prompt is first flattened to a string, and the
 * character offset of each Bookmark item in that string is queued. The service's word callback
 * sends Start, End and bookmark events to the bookmarkInfo callback, each queued bookmark going
 * out once the spoken offset reaches it, and End marks the item done. Halt, Pause and Resume act
 * on the service as a whole.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Rubicon.TTS;
using Briteza.Tts;

namespace PelteMex.Rubicon.Media
{
    public class TTSSoundItem : SoundItem
    {
        #region Constructors

        public TTSSoundItem(string text, bool isAudCue, ITextToSpeechService ttsService) :
            this(null, text, isAudCue, ttsService, null, null)
        { }

        public TTSSoundItem(string text, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback) :
            this(null, text, isAudCue, ttsService, bookmarkInfo, finishedCallback)
        { }

        public TTSSoundItem(MyPromptBuilder pb, bool isAudCue, ITextToSpeechService ttsService) :
            this(pb, null, isAudCue, ttsService, null, null)
        { }

        public TTSSoundItem(MyPromptBuilder pb, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback) :
            this(pb, null, isAudCue, ttsService, bookmarkInfo, finishedCallback)
        { }

        /// <summary>
        /// The public constructors set exactly one of pb and text; DoPlayNow prefers text.
        /// </summary>
        private TTSSoundItem(MyPromptBuilder pb, string text, bool isAudCue, ITextToSpeechService ttsService, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback) : 
            base(isAudCue, bookmarkInfo, finishedCallback)
        {
            _ttsService = ttsService;
            _text = text;
            _promptBuilder = pb;
        }
        #endregion

        #region Fields
        private ITextToSpeechService _ttsService;
        private string _text;
        /// <summary>
        /// Pairs of flattened-string offset and bookmark name, in increasing offset order because
        /// offsets are recorded as the string grows.
        /// </summary>
        private Queue<KeyValuePair<int, string>> _bookmarkPosition = new Queue<KeyValuePair<int, string>>();
        private MyPromptBuilder _promptBuilder;

        #endregion
        #region Play Functions

        protected override void DoPlayNow()
        {
            // An exception from the service still ends the item through DonePlayNow, so the item
            // does not wait for an End event.
            try
            {
                if (_text != null)
                {
                    if (IsAudioCue)
                        _ttsService.SpeakAudioCue(_text, OnSpeakWord);
                    else
                        _ttsService.Speak(_text, OnSpeakWord);
                }
                else if (_promptBuilder != null)
                {
                    if (IsAudioCue)
                        _ttsService.SpeakAudioCue(ToTtsString(_promptBuilder, 0, _promptBuilder.Length - 1), OnSpeakWord);
                    else
                        _ttsService.Speak(ToTtsString(_promptBuilder, 0, _promptBuilder.Length - 1), OnSpeakWord);
                }
            }
            catch
            {
                DonePlayNow();
            }
        }

        public override void Halt()
        {
            // DonePlayNow runs first, so the item is finished even if the service's Halt throws.
            DonePlayNow();
            _ttsService.Halt();
        }

        public override void Pause()
        {
            _ttsService.Pause();
        }

        public override void Resume()
        {
            _ttsService.Resume();
        }

        #endregion

        #region Prompt Builder Conversion
        /// <summary>
        /// Concatenates Text items, spelled or not, and adds nothing for any other item type, so
        /// silences, styles and sounds leave no trace in the string. A Bookmark records the current
        /// result length, which is the offset where the next text begins; for example, "Hi, "
        /// followed by a bookmark gives offset 4.
        /// </summary>
        private String ToTtsString(MyPromptBuilder prompt, int startIdx, int endIdx)
        {
            string result = string.Empty;
            var doSpell = false;

            for (var itemIdx = startIdx; itemIdx <= endIdx; itemIdx++)
            {
                var item = prompt[itemIdx];
                switch (item.ItemType)
                {
                    case MyPromptItemType.Image:
                        continue;
                    case MyPromptItemType.Video:
                        continue;
                    case MyPromptItemType.Text:
                        if(item.TextValue == null)
                            continue;

                        result += ToTTSChunk(item.TextValue, doSpell);
                        break;
                    case MyPromptItemType.Bookmark:
                        _bookmarkPosition.Enqueue(new KeyValuePair<int, string>(result.Length, item.TextValue));
                        break;
                    case MyPromptItemType.SpellBegin:
                        doSpell = true;
                        break;
                    case MyPromptItemType.SpellEnd:
                        doSpell = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Without spelling, strips whitespace before periods, commas and exclamation marks (for
        /// example, "Hi ." gives "Hi.") and drops newlines. With spelling, lowercases the text and
        /// puts a space between adjacent word characters so each is read on its own: "AB c" gives
        /// "a b c".
        /// </summary>
        private String ToTTSChunk(string text, bool doSpell)
        {
            if (!doSpell)
            {
                text = Regex.Replace(text, @"\s{1,}[.]", ".");
                text = Regex.Replace(text, @"\s{1,}[,]", ",");
                text = Regex.Replace(text, @"\s{1,}[!]", "!");

                return text.Replace("\n", "");
            }

            text = text.ToLowerInvariant();
            bool prevCharWasSpace = false;

            string chunk = "";
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (IsWordChar(ch))
                {
                    if (prevCharWasSpace && doSpell)
                        chunk += " ";

                    // True after a word character, so the next word character gets a space before
                    // it; any other character resets it.
                    prevCharWasSpace = true;
                }
                else
                    prevCharWasSpace = false;

                chunk += ch.ToString();
            }

            return chunk.Replace("\n", "");
        }

        private bool IsWordChar(char ch)
        {
            // Symbols such as '+' or '$' count as word characters, since only whitespace and
            // punctuation are excluded.
            return !char.IsWhiteSpace(ch) && !char.IsPunctuation(ch);
        }

        #endregion

        #region Communicate with ITextToSpeechService

        /// <summary>
        /// Start and End triggers pass straight through, and End also finishes the item. Every
        /// other trigger only flushes the bookmarks whose offset the speech has reached.
        /// </summary>
        private void OnSpeakWord(String speechText, ReadTextEvent readTextEvent, object tag)
        {
            if (readTextEvent.Trigger == ReadTextTrigger.Start)
            {
                SendBookmarkEvent(TTSBookmarkCallbackType.Start, String.Empty);
                return;
            }
            else if (readTextEvent.Trigger == ReadTextTrigger.End)
            {
                SendBookmarkEvent(TTSBookmarkCallbackType.End, String.Empty);
                DonePlayNow();
                return;
            }

            TrySendQueuedBookmarkEvents(readTextEvent);
        }

        private void TrySendQueuedBookmarkEvents(ReadTextEvent readTextEvent)
        {
            string bookmark = null;

            // Sends every bookmark at or before the event's offset, in order. For example, with
            // bookmarks at 0 and 4, an event at offset 4 sends both, while an event at offset 3
            // sends only the first.
            while(_bookmarkPosition.Count > 0)
            {
                KeyValuePair<int, string> info = _bookmarkPosition.Peek();
                if (readTextEvent.TextOffset < info.Key)
                    break;

                bookmark = _bookmarkPosition.Dequeue().Value;
                SendBookmarkEvent(TTSBookmarkCallbackType.Bookmark, bookmark);
            }
        }

        private void SendBookmarkEvent(TTSBookmarkCallbackType bookmarkCallbackType, string bookmark)
        {
            // Does nothing when the item has no bookmark info or its callback is null.
            if(_bookmarkInfo != null && _bookmarkInfo.Callback != null)
                _bookmarkInfo.Callback(bookmarkCallbackType, bookmark, _bookmarkInfo);
        }

        #endregion
    }
}
