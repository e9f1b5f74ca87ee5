/*
 * Sound and speech control: text-to-speech and audio-cue voices, each with their own rate and
 * volume, audio recording returned as bytes, speaking text through a media cache manager, playing
 * sounds by id or from a byte buffer, and halting, suspending or resuming output. Overloads that
 * take a SoundFinishedCallback let the caller hear when a sound ends.
 */
using Brevity;
using PelteMex.AtlasCore.NetStandard;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    public interface ISoundManager
    {
        string TTSVoice { get; set; }
        int TTSRate { get; set; }
        int TTSVolume { get; set; }
        string AudioCueVoice { get; set; }
        int AudioCueRate { get; set; }
        int AudioCueVolume { get; set; }

        /// <summary>
        /// Recording starts here, and EndAudioRecording hands back the captured audio as a byte
        /// array.
        /// </summary>
        bool StartAudioRecording();
        byte[] EndAudioRecording();
        void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text);
        void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback);
        void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots);
        void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots, 
                                 global::PelteMex.Core.TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback);
        void SpeakAudioCue(string text);
        void SpeakAudioCue(string text, SoundFinishedCallback finishedCallback);
        bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId);
        bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback);
        bool PlaySound(byte[] buffer);
        void Halt();
        void StartAudioService();
        void SuspendManager();
        void HaltAllSounds();
        void ResumeManager();
        bool IsPlaying();
        bool IsPlayingAudioCue();
    }
}
