/*
 * Label and symbol arrangements. The trailing names are aliases: Above equals TopCenter and
 * NO_LABEL equals SymbolOnly.
 */
namespace PelteMex.Atom;

public enum SmartSymLayout
{
    TopCenter,
    BottomCenter,
    SymbolOnly,
    LabelRightSymbolLeft,
    LabelLeftSymbolRight,
    LabelOnlyCenter,
    Above = TopCenter,
    Below = BottomCenter,
    Middle = LabelOnlyCenter,
    NO_LABEL = SymbolOnly
}
