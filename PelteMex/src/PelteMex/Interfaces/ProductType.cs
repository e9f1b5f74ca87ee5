/*
 * Product flags, one bit each, so a value such as Atlas | AtlasPlayer (0x18) can name several
 * products.
 */
using System;

namespace PelteMex.Interfaces
{
    [Flags]
    public enum ProductType
    {
        Unknown = 0x00,
        Xpress = 0x01,
        XpressDesktopEditor = 0x02,
        Series6 = 0x04,
        Atlas = 0x08,
        AtlasPlayer = 0x10,
        Rubicon = 0x20,
        RubiconPlayer = 0x40,
        Classic = 0x80,
        RubiconSW = 0x100,
        DesigningRWA = 0x200,
    }
}
