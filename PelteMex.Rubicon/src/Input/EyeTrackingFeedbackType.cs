/*
 * Eye-tracking feedback styles; Clock and Invisible also appear as PendingSelectionStyle members.
 */
namespace PelteMex.Rubicon.Input
{
    public enum EyeTrackingFeedbackType
    {
        Clock,
        ShrinkingDot,
        Invisible
    }
}
