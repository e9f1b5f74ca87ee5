// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// Content type of an activity, with NotSet for when none has been chosen.
    /// </summary>
    public enum ActivityContentType
    {
        Onscreen,
        Print,
        NotSet
    }
}
