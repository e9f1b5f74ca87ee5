/*
 * Download stages; Start (3) sorts after Complete (2), which Finish aliases.
 */
namespace Briredex.Updater.Common.Models
{
  public enum DownloadStage
  {
    Downloading,
    Verifying,
    Complete,
    Start,
    Finish = Complete
  }
}
