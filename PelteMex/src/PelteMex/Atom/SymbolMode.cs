/*
 * Symbol modes Off, On and Defer. The hidden aliases Symbolate and NoSymbols equal On (1) and Off
 * (0).
 */
namespace PelteMex.Atom;

public enum SymbolMode
{
    Off,
    On,
    Defer,
    [AseActionCommon.EnumValueFlagAttr(AseActionCommon.EnumValueFlags.Hidden)]
    Symbolate = 1,
    [AseActionCommon.EnumValueFlagAttr(AseActionCommon.EnumValueFlags.Hidden)]
    NoSymbols = 0,
    Active = On,
}
