/*
 * Measures text and returns integer split positions through SplitAt and SplitAtExact.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public interface ITextMeasurementService
    {
        TextMeasurement MeasureText(TextMeasureRequest measureRequest);

        int SplitAt(TextSplitRequest splitRequest);

        int SplitAtExact(TextSplitRequest splitRequest);
    }
}
