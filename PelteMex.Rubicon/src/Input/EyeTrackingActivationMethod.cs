/*
 * Eye-tracking activation choices: none, dwell, switch, or either switch or dwell.
 */
namespace PelteMex.Rubicon.Input
{
    public enum EyeTrackingActivationMethod
    {
        None,
        Dwell,
        Switch,
        SwitchOrDwell
    }
}
