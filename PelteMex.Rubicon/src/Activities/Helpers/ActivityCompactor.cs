using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers
{
    /// <summary>
    /// Compacts the open activity's file once a quarter of it is space that deleted records left.
    /// </summary>
    public class ActivityCompactor : IActivityCompactor
    {
        private const float UnusedPercentToCompact = 25.0f;
        private readonly MpsManager _manager;

        public ActivityCompactor(MpsManager manager)
        {
            _manager = manager;
        }

        public bool ShouldCompact()
        {
            return _manager.IsOpen && _manager.GetUnusedPercent() >= UnusedPercentToCompact;
        }

        public void CompactFile(bool reopen)
        {
            _manager.CompactFile(reopen);
        }
    }
}
