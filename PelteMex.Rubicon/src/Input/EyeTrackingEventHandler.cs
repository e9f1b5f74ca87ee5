/*
 * Declares a void callback that receives an EyeTrackingSettings object.
 */
namespace PelteMex.Rubicon.Input
{
    public delegate void EyeTrackingSettingsChangedHandler(EyeTrackingSettings settings);
}
