// ReSharper disable once CheckNamespace
namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// ShouldCompact reports whether the activity file needs compacting; CompactFile takes a reopen
    /// flag.
    /// </summary>
    public interface IActivityCompactor
    {
        bool ShouldCompact();
        void CompactFile(bool reopen);
    }
}
