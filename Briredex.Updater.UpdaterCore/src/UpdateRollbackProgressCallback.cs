/*
 * Signature for reporting rollback progress as processed and total entry counts, plus completion
 * and error flags.
 */
namespace Briredex.Updater.UpdaterCore
{
    public delegate void UpdateRollbackProgressCallback(long processedEntries, long totalEntries, bool completed, bool error);
}
