/*
 * Three dot sizes, Small 0 through Large 2, for eye-tracking feedback.
 */
namespace PelteMex.Rubicon.Input
{
    public enum EyeTrackingFeedbackDotSize
    {
        Small,
        Medium,
        Large
    }
}
