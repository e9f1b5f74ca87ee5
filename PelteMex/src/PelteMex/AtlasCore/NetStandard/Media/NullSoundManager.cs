/*
 * Implements ISoundManager without playing anything. The six voice and cue settings are
 * auto-properties that keep whatever is written, but speaking, playing, recording and the
 * lifecycle calls do nothing. Every query reports failure or silence, so a caller gets the answers
 * of a player that never starts.
 */
using PelteMex.Core;
using ProjectSys;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// The sound manager of a window that prints: it keeps its settings, plays nothing, and reports
    /// that nothing is playing.
    /// </summary>
    public class NullSoundManager : ISoundManager
    {
        public string TTSVoice { get; set; }
        public int TTSRate { get; set; }
        public int TTSVolume { get; set; }
        public string AudioCueVoice { get; set; }
        public int AudioCueRate { get; set; }
        public int AudioCueVolume { get; set; }

        public bool StartAudioRecording()
        {
            // Recording never starts, and EndAudioRecording correspondingly returns null rather
            // than an empty buffer.
            return false;
        }

        public byte[] EndAudioRecording()
        {
            return null;
        }

        public void SpeakText(MpsMediaCacheManager mngr, string text)
        {
        }

        /// <summary>
        /// finishedCallback is never invoked, here or in any other overload that takes one.
        /// </summary>
        public void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback)
        {
        }

        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots)
        {
        }

        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback)
        {
        }

        public void SpeakAudioCue(string text)
        {
        }

        public void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback)
        {
        }

        public bool PlaySound(MpsMediaCacheManager mngr, string soundId)
        {
            return false;
        }

        /// <summary>
        /// Returns false whether queue is set or not, and never calls finishedCallback.
        /// </summary>
        public bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            return false;
        }

        public bool PlaySound(byte[] buffer)
        {
            return false;
        }

        public void Halt()
        {
        }

        public void StartAudioService()
        {
        }

        public void SuspendManager()
        {
        }

        public void HaltAllSounds()
        {
        }

        public void ResumeManager()
        {
        }

        /// <summary>
        /// Nothing ever starts, so this stays false after any PlaySound or SpeakText call.
        /// </summary>
        public bool IsPlaying()
        {
            return false;
        }

        public bool IsPlayingAudioCue()
        {
            return false;
        }
    }
}
