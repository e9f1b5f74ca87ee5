/*
 * Color choice: color, monochrome only, or monochrome then color.
 */
namespace PelteMex.LWData;

public enum ColorPreferenceEnum
{
    Color,
    MonoOnly,
    MonoThenColor
}
