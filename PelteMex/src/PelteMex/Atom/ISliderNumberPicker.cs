/*
 * Slider-based integer picker system dialog; a SliderValueCallback maps each int value to a
 * string.
 */
namespace PelteMex.Atom;

using PelteMex.Interfaces;

public delegate string SliderValueCallback(int value);

public interface ISliderNumberPicker : IAtomSystemDialog
{
    /// <summary>
    /// low and hi bound the value, while increment and pageSize are its two step sizes.
    /// </summary>
    void InitializeDialog(string prompt, string lowValString, string hiValString, int low, int hi, int val, int increment, int pageSize, SliderValueCallback valueFn);

    int IntResult { get; }
}
