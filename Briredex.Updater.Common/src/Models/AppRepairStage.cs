/*
 * Repair progress stages; Repaired aliases Completed.
 */
namespace Briredex.Updater.Common.Models
{
  public enum AppRepairStage
  {
    Started,
    Reinstalling,
    Verifying,
    NoErrors,
    Completed,
    Repaired = Completed
  }
}
