/*
 * Commands and state for a video player owned by an atom: loading and unloading an item, playback,
 * volume and mute, seeking by long positions, visibility and the last error. The ItemLoaded and
 * ItemCompleted events pass the player and a media file id, while OnItemLoaded and OnItemCompleted
 * each take a string.
 */
namespace PelteMex.AtlasCore.NetStandard.Media
{
    public interface IVideoPlayerCommander
    {
        global::PelteMex.Atom.Atom AtomOwner { get; }

        event MediaPlayerEventHandler ItemLoaded;
        event MediaPlayerEventHandler ItemCompleted;

        string CurrentUri { get; }
        bool AudioOnly { get; }
        bool Muted { get; }
        bool Repeat { get; set; }
        string LastErrorMsg { get; }
        int LastErrorCode { get; }
        bool VideoVisible { get; set; }

        bool AudioMute(bool bMute);
        bool AudioVol(int vol);
        bool VolumeDown();
        bool VolumeUp();
        int GetVolume();
        bool Play();
        bool Pause();
        bool JumpForward();
        bool JumpReverse();
        bool Stop();
        long GetPosition();
        long GetDuration();
        bool SetPosition(long pos);
        bool Restart();
        PlayerState GetState();
        /// <summary>
        /// Bundles state, volume, duration, position, mute, repeat and URI in one IPlayerStatus.
        /// </summary>
        IPlayerStatus GetPlayerStatus();
        bool Preload(string item, bool repeat);
        bool Unload();
        void OnItemLoaded(string eventArgs);
        void OnItemCompleted(string eventArgs);
    }
}
