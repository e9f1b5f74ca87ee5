/*
 * Progress for a repair operation; its stage text is the repair stage enum's name.
 */
using Briredex.Updater.Common.Models;

namespace Briredex.Updater.HelperCore.Models
{
    public class RepairProgress : OperationProgress
    {
        public AppRepairStage RepairStage { get; set; }

        public override string GetStageAsString()
        {
            return RepairStage.ToString();
        }
    }
}
