namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// None is zero and means no media loaded.
    /// </summary>
    public enum PlayerState
    {
        None = 0,
        Running,
        Paused,
        Stopped,
        // The player has no media loaded (the renderer could not be asked)
        Closed = None
    }
}
