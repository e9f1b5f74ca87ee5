/*
 * OS kinds; Mac aliases OSX, and Any shares Unknown's value, 5.
 */
namespace PelteMex.AtlasCore.NetStandard.Platform
{
    public enum RuntimeOS
    {
        Windows,
        OSX,
        Linux,
        Android,
        IOS,
        Unknown,
        Mac = OSX,
        Any = Unknown
    }
}
