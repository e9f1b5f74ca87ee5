using System;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;

namespace PelteMex.Rubicon.Media
{
    /// <summary>
    /// One entry of the sound queue. PlayNow starts it; the item counts as completed once
    /// DonePlayNow runs, which calls the finished callback a single time.
    /// </summary>
    public abstract class SoundItem
    {
        protected readonly TTSBookmarkInfo _bookmarkInfo;
        private SoundFinishedCallback _finishedCallback;

        protected SoundItem(bool isAudioCue, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
            IsAudioCue = isAudioCue;
            _bookmarkInfo = bookmarkInfo;
            _finishedCallback = finishedCallback;
        }

        public Guid SoundItemId { get; } = Guid.NewGuid();

        public bool IsAudioCue { get; }

        public bool IsItemCompleted { get; private set; }

        public void SetCallback(SoundFinishedCallback finishedCallback)
        {
            _finishedCallback = finishedCallback;
        }

        public void PlayNow()
        {
            DoPlayNow();
        }

        protected abstract void DoPlayNow();

        protected void DonePlayNow()
        {
            if (IsItemCompleted)
                return;
            IsItemCompleted = true;
            _finishedCallback?.Invoke();
        }

        public abstract void Halt();

        public abstract void Pause();

        public abstract void Resume();
    }
}
