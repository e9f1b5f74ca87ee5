/*
 * Media kind bits in a uint; All sets all 32 bits, so it contains every group.
 */
using System;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    [Flags]
    public enum MimeTypeGroup : uint
    {
        None = 0,
        Audio = 1 << 0,
        Video = 1 << 1,
        Image = 1 << 2,
        All = uint.MaxValue
    }
}
