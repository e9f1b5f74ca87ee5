/*
 * Eye selection whose values 0, 1 and 2 mean left, right and both.
 */
namespace PelteMex.Rubicon.Electron.Services.EyeTracking.Briteza
{
    public enum tobii_enabled_eye_t
    {
        TOBII_ENABLED_EYE_LEFT, TOBII_ENABLED_EYE_RIGHT, TOBII_ENABLED_EYE_BOTH
    }
}
