/*
 * Device kinds with fixed numbers; Linux and Chromebook share 2, and RubiconI28 is ISeries's 5, so
 * those names compare equal.
 */
namespace PelteMex.AtlasCore.NetStandard.Platform
{
    public enum DeviceType
    {
        Unknown = 0,
        OSX = 1,
        Linux = 2,
        Chromebook = 2,
        GenericWindows = 3,
        BritezaSurfacePro = 4,
        ISeries = 5,
        Human = 6,
        Indi7 = 7,
        GibbonTouch = 8,
        GibbonGaze = 9,
        Android = 10,
        IOS = 11,
        RubiconI28 = ISeries,
        Lyric = 12
    }
}
