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
        Stopped
    }
}
