/*
 * Base progress record for download, update and repair operations; subclasses supply the stage
 * text.
 */
namespace Briredex.Updater.HelperCore.Models
{
    public abstract class OperationProgress
    {
        public bool Error { get; set; }
        public FailureReason ReasonForFailure { get; set; }
        public int StageProgress { get; set; }

        public abstract string GetStageAsString();
    }
}
