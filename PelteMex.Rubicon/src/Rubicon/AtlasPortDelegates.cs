using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Called periodically during conversion to update a progress bar.
    /// Will include an ConvertActivityProgressEvent object, which will contain information on the progress.
    /// </summary>
    public delegate void ConvertActivityProgressHandler(ConvertActivityProgress progress);

    /// <summary>
    /// Called once on an activity to convert complete.
    /// </summary>
    public delegate void ConvertActivityCompletionHandler(bool canceled, string[] warnings);

}
