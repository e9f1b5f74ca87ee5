/*
 * Two named directions, horizontal and vertical.
 */
namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    public enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
