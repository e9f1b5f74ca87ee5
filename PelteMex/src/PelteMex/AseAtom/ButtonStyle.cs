/*
 * Styles a button can take, with hotspot and freeform variants.
 */
namespace PelteMex.AseAtom
{
    public enum ButtonStyle
    {
        Standard,
        Hotspot,
        Freeform,
        FreeformHotspot
    }
}
