/*
 * Easing curves for animation timing: none, linear, ease in, ease out, or both.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    public enum AnimationTimingFunction
    {
        None,
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    };
}
