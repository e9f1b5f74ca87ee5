/*
 * Handler for player events, given the player and a media file id.
 */
namespace PelteMex.AtlasCore.NetStandard.Media
{
    public delegate void MediaPlayerEventHandler(IVideoPlayerCommander player, string mediaFileId);
}
