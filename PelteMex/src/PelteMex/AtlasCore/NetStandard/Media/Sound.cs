namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// Marks sound that plays through the host's media service.
    /// </summary>
    public static class Sound
    {
    }
}
