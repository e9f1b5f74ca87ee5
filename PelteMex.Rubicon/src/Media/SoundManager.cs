/*
 * Plays speech, audio cues and sound files through a first-in, first-out queue of SoundItem
 * objects, and also plays unqueued sounds that start at once. Speak and PlaySound build
 * TTSSoundItem or URIRequestSoundItem objects. A 500 ms timer starts the oldest queued item
 * whenever the current one is missing or finished; while suspended, it only halts the current
 * item. Marked-up text is split at sound items into speech and file items, and the finish callback
 * goes to the last one. Speech halts a playing cue, and a cue is skipped while speech is queued,
 * playing or paused.
 */
using System;
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.TTS;
using CommonRefactor.Base.Threading;
using ProjectSys;

namespace PelteMex.Rubicon.Media
{
    /// <summary>
    /// SoundManager handles playing speech & audio cues as well as recording sound.
    ///     Sounds are played back in a queue of SoundItems.
    /// </summary>
    public class SoundManager : ISoundManager
    {
        /// <summary>
        /// The timer starts here, so the queue is polled from construction on.
        /// </summary>
        public SoundManager(IMediaServiceManager mediaServiceManager, IAudioPlaybackService playbackService, IAudioRecordingService recordingService, ITextToSpeechService textToSpeechService)
        {
            _mediaServiceManager = mediaServiceManager;
            PlaybackService = playbackService;
            RecordingService = recordingService;
            TextToSpeechService = textToSpeechService;
                        
            _soundQueue = new List<SoundItem>();
            _unqueuedSounds = new List<SoundItem>();
            _currentItem = null;
            _isPaused = false;

            _soundQueueTimer = new System.Timers.Timer();
            // Polling period in milliseconds; after an item finishes, the next one can wait up to
            // this long to start.
            _soundQueueTimer.Interval = 500;
            _soundQueueTimer.Elapsed += _soundQueueTimer_tick;
            // With a SynchronizingObject set, System.Timers.Timer raises Elapsed through that
            // object rather than directly on a thread-pool thread.
            _soundQueueTimer.SynchronizingObject = new SynchronizationContextInvoke(_soundQueueTimer);
            _soundQueueTimer.Start();
        }

        public void StartAudioService()
        {
            // The constructor already started the timer; calling Start on a running timer just
            // leaves it enabled.
            _soundQueueTimer.Start();
        }

        public void SuspendManager()
        {
            // The flag is set first so the timer tick, which also halts the current item while
            // suspended, does not start the next queued item. Queued items stay and are picked up
            // again on ticks after ResumeManager.
            _isSuspended = true;
            if (_currentItem != null && !_currentItem.IsItemCompleted)
                _currentItem.Halt();
            var request = new SuspendAudioServiceRequest();
            PlaybackService.ProcessAudioPlaybackRequest(request);
        }

        public void ResumeManager()
        {
            _isSuspended = false;
            var request = new ResumeAudioServiceRequest();
            PlaybackService.ProcessAudioPlaybackRequest(request);
        }

        public bool StartAudioRecording()
        {
            return RecordingService != null && RecordingService.StartAudioRecording();
        }

        public byte[] EndAudioRecording()
        {
            return RecordingService?.EndAudioRecording();
        }
        
        #region Speak Functions

        public IAudioPlaybackService PlaybackService
        {
            get; 
            private set;
        }

        public IAudioRecordingService RecordingService
        {
            get; 
            private set;
        }

        public ITextToSpeechService TextToSpeechService
        {
            get;
            private set;
        }

        public void SpeakText(MpsMediaCacheManager mngr, string text)
        {
            ProcessAndSpeakText(mngr, text, true, null, null);
        }

        public void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback)
        {
            ProcessAndSpeakText(mngr, text, true, null, finishedCallback);
        }

        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots)
        {
            ProcessAndSpeakText(mngr, text, expandSlots, null, null);
        }

        /// <summary>
        /// addBookmarks is true only when bookmarkInfo is non-null, so word bookmarks are generated
        /// only when someone can receive them. A null or empty text produces no items, and the
        /// callback runs at once instead.
        /// </summary>
        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if (!string.IsNullOrEmpty(text))
            {
                var pb = SplitTextForSpeech(mngr, text, bookmarkInfo != null, expandSlots);
                Speak(pb, bookmarkInfo, finishedCallback);
            }
            else
            {
                finishedCallback?.Invoke();
            }
        }

        public bool Speak(String text, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            // ReturnError runs the callback before returning false, so an empty request still
            // reports completion.
            if (String.IsNullOrEmpty(text))
                return ReturnError(finishedCallback);

            // Halt also clears the whole queue, so a playing cue and everything queued behind it
            // are dropped before this speech is added.
            if (IsPlayingAudioCue())
                Halt();
            if (IsPaused())
                Resume();

            // Raw text goes to the TTS service as written, with no markup parsing and no bookmark
            // splitting.
            var item = new TTSSoundItem(text, false, TextToSpeechService, bookmarkInfo, finishedCallback);
            Enqueue(item);

            return true;
        }

        private bool Speak(MyPromptBuilder pb, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if ((pb == null) || (pb.Length == 0))
                return ReturnError(finishedCallback);

            // Unlike Speak(string), this also clears the current item reference, so the next tick
            // starts the queue without consulting the halted item.
            if (IsPlayingAudioCue())
            {
                Halt();
                _currentItem = null;
            }

            // Removes cues that are still waiting in the queue, since Halt above only ran when a
            // cue was the current item.
            ClearAllAudioCues();

            if (IsPaused())
                Resume();

            if (EnqueuePromptBuilder(pb, true, bookmarkInfo, finishedCallback) == false)
                return false;
            return true;
        }

        public void SpeakAudioCue(String text) { SpeakAudioCue(text, null); }

        public void SpeakAudioCue(String text, SoundFinishedCallback finishedCallback)
        {
            // Any queued speech item takes precedence over a new cue, and the cue is dropped
            // without running its callback.
            if (IsSpeechQueued())
                return;

            // A playing cue is replaced by the new one; any other item that is playing or paused
            // blocks the cue.
            if (IsPlayingAudioCue())
                Halt();
            else if (IsPlaying() || IsPaused())
                return;

            var item = new TTSSoundItem(text, true, TextToSpeechService, null, finishedCallback);
            Enqueue(item);
        }

        public bool IsPlayingAudioCue()
        {
            // IsPlaying is false when _currentItem is null, so the short-circuit keeps IsAudioCue
            // from being read on null.
            return IsPlaying() && _currentItem.IsAudioCue;
        }

        /// <summary>
        /// The voice, rate and volume settings forward straight to the TTS service; the manager
        /// keeps no copy of them.
        /// </summary>
        public string TTSVoice
        {
            get { return TextToSpeechService.TextToSpeechVoice; }
            set { TextToSpeechService.TextToSpeechVoice = value; }
        }

        public int TTSRate
        {
            get { return TextToSpeechService.TextToSpeechRate; }
            set { TextToSpeechService.TextToSpeechRate = value; }
        }

        public int TTSVolume
        {
            get { return TextToSpeechService.TextToSpeechVolume; }
            set { TextToSpeechService.TextToSpeechVolume = value; }
        }

        public string AudioCueVoice
        {
            get { return TextToSpeechService.AudioCueVoice; }
            set { TextToSpeechService.AudioCueVoice = value; }
        }

        public int AudioCueRate
        {
            get { return TextToSpeechService.AudioCueRate; }
            set { TextToSpeechService.AudioCueRate = value; }
        }

        public int AudioCueVolume
        {
            get { return TextToSpeechService.AudioCueVolume; }
            set { TextToSpeechService.AudioCueVolume = value; }
        }

        private bool IsSpeechQueued()
        {
            // True when at least one queued item is speech rather than a cue; the current item is
            // not checked.
            foreach (var item in _soundQueue)
            {
                if (item.IsAudioCue == false)
                    return true;
            }
            return false;
        }

        #endregion
        #region PreProcess Prompt Builder

        /// <summary>
        /// Splits the builder at each Sound item. The run before a sound becomes a TTSSoundItem,
        /// the sound becomes a URIRequestSoundItem, and any tail after the last sound becomes one
        /// more TTSSoundItem. Example: items Text, Bookmark, Sound, Text give TTS(0..1), sound(2),
        /// TTS(3..3), queued in that order. Every speech part receives bookmarkInfo. Returns false
        /// only for a null or empty builder.
        /// </summary>
        private bool EnqueuePromptBuilder(MyPromptBuilder pb, bool isAsync, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            if ((pb == null) || (pb.Length == 0))
                return false;

            int pbStartIdx = 0;
            int snIdx;
            SoundItem lastEnqueued = null;
            while ((snIdx = pb.FindItemOfType(pbStartIdx, MyPromptItemType.Sound)) >= 0)
            {
                // Skipped when two sound items are adjacent or the builder starts with one, so no
                // empty speech item is made.
                if (snIdx > pbStartIdx)
                {
                    // The end index snIdx - 1 makes the range stop just before the sound item.
                    MyPromptBuilder tmp = new MyPromptBuilder(pb, pbStartIdx, snIdx - 1);
                    var item = new TTSSoundItem(tmp, false, TextToSpeechService, bookmarkInfo, null);
                    lastEnqueued = item;
                    Enqueue(item);
                }

                var fileID = pb[snIdx].TextValue;
                // The sound item's text is a file id, which the media service manager turns into a
                // request URI.
                var request =_mediaServiceManager.BuildUri(fileID);
                // Only the last item gets the callback, through SetCallback below. isAsync is not
                // read.
                var soundItem = new URIRequestSoundItem(request, PlaybackService, null);
                Enqueue(soundItem);
                lastEnqueued = soundItem;

                pbStartIdx = snIdx + 1;
            }

            if (pbStartIdx < pb.Length)
            {
                MyPromptBuilder tmp;
                // With no Sound items at all, the original builder is used whole instead of a new
                // range builder.
                if (pbStartIdx == 0)
                {
                    tmp = pb;
                }
                else
                {
                    tmp = new MyPromptBuilder(pb, pbStartIdx, pb.Length - 1);
                }
                var item = new TTSSoundItem(tmp, false, TextToSpeechService, bookmarkInfo, null);
                lastEnqueued = item;
                Enqueue(item);
            }

            // The queue plays in order and this part was queued last, so the callback runs after
            // all parts have played.
            lastEnqueued?.SetCallback(finishedCallback);

            return true;
        }

        /// <summary>
        /// Shared failure path: the callback still runs, so a rejected request also reports
        /// completion, and the caller gets false.
        /// </summary>
        private bool ReturnError(SoundFinishedCallback finishedCallback)
        {
            finishedCallback?.Invoke();
            return false;
        }

        private void ClearAllAudioCues()
        {
            // ii advances only when nothing was removed, because RemoveAt shifts the next item
            // into slot ii.
            int ii = 0;
            while (ii < _soundQueue.Count)
            {
                if (_soundQueue[ii].IsAudioCue)
                    _soundQueue.RemoveAt(ii);
                else
                    ii ++;
            }
        }

        /// <summary>
        /// Turns marked-up text into a prompt. Plain runs go through AddPlainTextToSpeech, and each
        /// parsed tag appends its matching sound, text, silence or style item. When addBookmarks is
        /// set, a "highlight#N" bookmark goes before each plain word and before each image-sound,
        /// text-sound and TTS-only tag, with N counting up from 0.
        /// </summary>
        private MyPromptBuilder SplitTextForSpeech(MpsMediaCacheManager mngr, string text, bool addBookmarks, bool expandSlots)
        {
            // Newlines become spaces so that words on adjacent lines stay separated.
            text = text.Replace("\n", " ");
            MyPromptBuilder pb = new MyPromptBuilder();

            // One index runs through the whole text, so each bookmark name is used once.
            int bookmarkIdx = 0;
            do
            {
                string plainText = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.None, true, ref text); //Grab all text that has no speech tags
                if (plainText != null && plainText.Length > 0)
                    AddPlainTextToSpeech(pb, plainText, addBookmarks, ref bookmarkIdx);                

                // A null text means nothing is left after the plain run, which ends the loop
                // before any tag is parsed.
                if (text == null)
                    break;

                TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
                switch (tag.TagType)
                {
                    case TextMarkupTagType.ImageSound:
                        if (addBookmarks)
                            bookmarkIdx = AppendBookmark(pb, bookmarkIdx);

                        // With a cache manager, the tag's id is mapped through
                        // GetEmbeddedFileName; without one, it is used as written.
                        string fileId = tag.StringValue;
                        if (mngr != null)
                            fileId = mngr.GetEmbeddedFileName(fileId);

                        pb.AppendSound(fileId);
                        break;
                    case TextMarkupTagType.TextSound:
                        if (addBookmarks)
                            bookmarkIdx = AppendBookmark(pb, bookmarkIdx);

                        // The tag as a whole gets one bookmark, so its own words are added without
                        // bookmarks.
                        AddPlainTextToSpeech(pb, tag.StringValue, false, ref bookmarkIdx);
                        break;
                    case TextMarkupTagType.TTSOnly:
                        if (addBookmarks)
                            bookmarkIdx = AppendBookmark(pb, bookmarkIdx);

                        pb.AppendText(tag.StringValue);
                        break;
                    // Silence and the style tags below add no bookmark.
                    case TextMarkupTagType.TTSSilence:
                        pb.AppendSilence(tag.IntValue);
                        break;
                    case TextMarkupTagType.TTSTag:
                        pb.AppendSpeechStyle(MyPromptItemType.Custom, tag.StringValue);
                        break;
                    case TextMarkupTagType.TTSSpeechRate:
                        pb.AppendSpeechStyle(MyPromptItemType.Rate, tag.IntValue);
                        break;
                    case TextMarkupTagType.TTSSpeechPitch:
                        pb.AppendSpeechStyle(MyPromptItemType.Pitch, tag.IntValue);
                        break;
                    case TextMarkupTagType.TTSSpeechVolume:
                        pb.AppendSpeechStyle(MyPromptItemType.Volume, tag.IntValue);
                        break;
                    case TextMarkupTagType.TTSSpeechEmphasis:
                        pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.StartEmphasis : MyPromptItemType.CancelEmphasis);
                        break;
                    case TextMarkupTagType.TTSSpeechWhisper:
                        pb.AppendSpeechStyle(tag.BoolValue ? MyPromptItemType.StartWhisper : MyPromptItemType.CancelWhisper);
                        break;
                    case TextMarkupTagType.TTSSpeechContext:
                        pb.AppendSpeechContext(tag.MPIContextValue);
                        break;
                    case TextMarkupTagType.TTSReset:
                        pb.AppendSpeechStyle(MyPromptItemType.ResetDefaults);
                        break;
                    case TextMarkupTagType.TTSEmphasis:
                        pb.AppendSpeechStyle(MyPromptItemType.Emphasis, 0);
                        break;
                    case TextMarkupTagType.TTSDefault:
                        pb.AppendSpeechStyle(MyPromptItemType.Normal);
                        break;
                    case TextMarkupTagType.TTSWhisper:
                        pb.AppendSpeechStyle(MyPromptItemType.Whisper);
                        break;
                    case TextMarkupTagType.TTSSpell:
                        pb.AppendSpeechStyle(MyPromptItemType.SpellBegin);
                        break;
                    case TextMarkupTagType.TTSSpellEnd:
                        pb.AppendSpeechStyle(MyPromptItemType.SpellEnd);
                        break;
                    case TextMarkupTagType.TTSAudioCue:
                        pb.AppendSpeechEffect(tag.StringValue);
                        break;
                    // Closing tags and any tag type not listed here add nothing to the prompt.
                    case TextMarkupTagType.AudioFormattingEnd:
                        break;
                }

            } while (text != null);

            return pb;
        }

        /// <summary>
        /// Splits text into chunks that each start at a word's first character and run through the
        /// non-word characters after it, with a bookmark before each chunk when asked. Example:
        /// "Hi, you" gives highlight#0, "Hi, ", highlight#1, "you". Leading non-word characters
        /// form their own chunk with no bookmark. markIdx is advanced in place, so numbering
        /// continues across calls.
        /// </summary>
        private void AddPlainTextToSpeech(MyPromptBuilder pb, string text, bool addBookmarks, ref int markIdx)
        {
            bool inWord = false;
            string currString = "";

            for (int i = 0; i < text.Length; i++)
            {
                bool isWordChar = LWDataManager.IsWordCharacter(text[i]);
                if (isWordChar)
                {
                    if (inWord)
                    {
                        currString += text[i];
                    }
                    else //appending a new word
                    {
                        // The previous chunk is flushed before the bookmark, so the bookmark sits
                        // just ahead of the new word.
                        if (currString.Length > 0)
                            pb.AppendText(currString);

                        if (addBookmarks)
                            markIdx = AppendBookmark(pb, markIdx);

                        currString = text.Substring(i, 1);
                        inWord = true;
                    }
                }
                else
                {
                    inWord = false;
                    currString += text[i];
                }
            }

            if (currString.Length > 0)
                pb.AppendText(currString);
        }

        /// <summary>
        /// Appends "highlight#idx" and returns idx + 1; for example, 3 gives "highlight#3" and
        /// returns 4. Callers store the result so that each name is unique.
        /// </summary>
        private int AppendBookmark(MyPromptBuilder pb, int idx)
        {
            pb.AppendBookmark("highlight#" + idx); 
            return ++idx;
        }

        #endregion
        #region Other Public Functions

        /// <summary>
        /// Plays a sound by looking up the file ID in the media cache manager
        /// </summary>
        public bool PlaySound(MpsMediaCacheManager mngr, string soundId)
        {
            return PlaySound(mngr, soundId, true, null);
        }

        public bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            // Without a cache manager, the id is treated as a file name already.
            if(mngr != null)
            {
                soundId = mngr.GetEmbeddedFileName(soundId);
            }

            // Also covers ids that the cache manager maps to null or empty: the callback runs and
            // nothing plays.
            if (string.IsNullOrEmpty(soundId))
            {
                finishedCallback?.Invoke();
                return false;
            }

            return PlaySound(soundId, queue, finishedCallback);
        }

        public bool PlaySound(byte[] buffer)
        {
            return true;
        }

        private bool PlaySound(string fileName)
        {
            return PlaySound(fileName, true, null);
        }

        /// <summary>
        /// Always returns true. The request URI comes from the media service manager, and the item
        /// receives the callback.
        /// </summary>
        private bool PlaySound(string fileName, bool queue, SoundFinishedCallback finishedCallback)
        {
            SoundItem soundItem =  new URIRequestSoundItem(_mediaServiceManager.BuildUri(fileName), PlaybackService, finishedCallback);
            PlayOrQueueSoundItem(soundItem, queue, finishedCallback);
            return true;
        }

        #endregion
        #region Button States

        /// <summary>
        /// Halts the current item and every queued one, then clears the pause flag; _currentItem
        /// still points at the halted item.
        /// </summary>
        public void Halt()
        {
            if (_currentItem != null)
                _currentItem.Halt();

            ClearQueue();
            _isPaused = false;
        }

        /// <summary>
        /// Sends a halt-all request to the playback service, forgets the unqueued sounds, then
        /// halts the current and queued items through Halt.
        /// </summary>
        public void HaltAllSounds()
        {
            var request = new HaltAllAudioPlaybackRequest();
            PlaybackService.ProcessAudioPlaybackRequest(request);
            _unqueuedSounds.Clear();
            Halt();
        }

        public void Pause()
        {
            // With no current item, Pause does nothing and leaves the flag unset.
            if (_currentItem != null)
            {
                _currentItem.Pause();
                _isPaused = true;
            }
        }

        public void Resume()
        {
            if (_currentItem != null && _isPaused)
            {
                _currentItem.Resume();
                _isPaused = false;
            }
        }
        
        #endregion
        #region Query State

        public bool IsPlaying()
        {
            // A paused item counts as not playing, so a pause is only visible through IsPaused.
            if(_isPaused)
                return false;

            return _currentItem != null && !_currentItem.IsItemCompleted;
        }

        public bool IsPaused()
        {
            return _isPaused;
        }
        #endregion
        #region Play Request Management

        /// <summary>
        /// With queue true, a playing cue is halted (which clears the queue) and a pause is lifted
        /// before the item is enqueued. With queue false, the item skips the queue and timer,
        /// starts at once alongside whatever is playing, and stays in _unqueuedSounds until it
        /// completes. Always returns true.
        /// </summary>
        private bool PlayOrQueueSoundItem(SoundItem item, bool queue, SoundFinishedCallback finishedCallback)
        {
            if (queue)
            {
                if (IsPlayingAudioCue())
                    Halt();

                if (IsPaused())
                    Resume();
            }

            if (queue)
            {
                Enqueue(item);
            }
            else
            {
                _unqueuedSounds.Add(item);
                // The item's callback is set so that completion first prunes finished unqueued
                // items and then runs the caller's callback.
                item.SetCallback(() => { UnqueuedItemComplete(); finishedCallback?.Invoke(); });
                item.PlayNow();
            }
            return true;
        }

        private void UnqueuedItemComplete()
        {
            // Removes every completed item, not just the one that called back.
            _unqueuedSounds.RemoveAll(item => item.IsItemCompleted);
        }

        private void Enqueue(SoundItem item)
        {
            // New items go to the front and DequeueToCurrent takes from the back, so the list
            // plays oldest first. Example: enqueuing A then B gives [B, A], and A is dequeued
            // first.
            _soundQueue.Insert(0, item);
        }

        private SoundItem DequeueToCurrent()
        {
            if (_soundQueue.Count == 0)
                return null;

            // Takes the oldest item and makes it current; the tick then starts it.
            var item = _soundQueue[_soundQueue.Count - 1];
            _soundQueue.Remove(item);
            _currentItem = item;

            return item;
        }

        private void ClearQueue()
        {
            foreach (var item in _soundQueue)
                item.Halt();

            _soundQueue.Clear();
        }

        /// <summary>
        /// While suspended, the tick halts the current item and starts nothing. Otherwise, once the
        /// current item is null or completed, it dequeues and plays the oldest queued item, so only
        /// one queued item plays at a time.
        /// </summary>
        private void _soundQueueTimer_tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_isSuspended)
            {
                if(_currentItem != null && !_currentItem.IsItemCompleted)
                    _currentItem.Halt();

                return;
            }

            if(_currentItem == null || _currentItem.IsItemCompleted)
            {
                SoundItem nextSound = DequeueToCurrent();
                nextSound?.PlayNow();
            }
        }
        
        #endregion

        /// <summary>
        /// Pending items, with the newest at index 0 and the oldest at the end.
        /// </summary>
        private List<SoundItem> _soundQueue;
        /// <summary>
        /// Items started outside the queue that have not yet been pruned after completing.
        /// </summary>
        private List<SoundItem> _unqueuedSounds;
        /// <summary>
        /// The item last started by the tick; it stays set after completion until the next dequeue,
        /// and Speak with a prompt builder clears it.
        /// </summary>
        private SoundItem _currentItem;
        /// <summary>
        /// True from a Pause on an existing item until Resume or Halt; IsPlaying reports false
        /// while it is set.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Set by SuspendManager and cleared by ResumeManager; the tick checks it first.
        /// </summary>
        private bool _isSuspended;
        private System.Timers.Timer _soundQueueTimer; //using this over Thread(s) to avoid hanging the program
        private AtlasCore.NetStandard.Media.IMediaServiceManager _mediaServiceManager;
    }
}
