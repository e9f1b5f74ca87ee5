/*
 * Whether to symbolate: following the configuration by default, always, or never; UseConfig
 * aliases Default.
 */
namespace PelteMex.Atom;

public enum SymbolateType
{
    Default,
    Always,
    Never,
    UseConfig = Default
}
