/*
 * Tags each item of a sequence with its owning registry as the sequence is read.
 */
using System.Collections.Generic;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.Common.Extensions
{
    public static class DataModelItemExtensions
    {
        public static IEnumerable<T> SetOwnership<T>(this IEnumerable<T> self, ITDUpdaterRegistry dbModel)
        {
            // Deferred by yield, so nothing is tagged until the result is enumerated, and each new
            // enumeration tags the items again.
            foreach (var item in self)
            {
                (item as DataModelItem).SetOwnership(dbModel);
                yield return item;
            }
        }
    }
}
