// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// UnDetermined is never returned by ActivityHelper.GetInteractionType, which falls back to
    /// Print.
    /// </summary>
    public enum InteractionType
    {
        Print,
        Interactive,
        UnDetermined
    }
}
