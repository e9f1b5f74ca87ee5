/*
 * One playlist entry by file name: preload, play, pause, stop, restart, seek by a long position,
 * and read duration, position and state.
 */
namespace PelteMex.AtlasCore.NetStandard.Media
{
    public interface IPlayListItem
    {
        string FileName { get; }

        bool Preload();
        bool Play();
        bool Pause();
        bool Stop();
        bool Restart();
        long GetDuration();
        long GetPosition();
        bool SetPosition(long pos);
        PlayerState GetState();
    }
}
