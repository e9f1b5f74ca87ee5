/*
 * Turns element effects on or off for a batch of interactors and returns the batch so calls can be
 * chained.
 */
using System.Collections.Generic;
using System.Linq;

namespace Tobii.InteractionLib.Wpf
{
    public static class WpfInteractorExtensions
    {
        public static IEnumerable<WpfInteractor> EnableEventEffects(this IEnumerable<WpfInteractor> interactors)
        {
            // An array is reused as is; any other sequence is copied once. A lazy query is
            // therefore not run again when the result is enumerated.
            var hack = interactors as WpfInteractor[] ?? interactors.ToArray();
            foreach (var interactor in hack)
            {
                interactor.EnableEventEffects();
            }
            // Returns the same materialized collection that was changed.
            return hack;
        }

        public static IEnumerable<WpfInteractor> DisableEventEffects(this IEnumerable<WpfInteractor> interactors)
        {
            // Same materializing step as EnableEventEffects, so the returned collection holds
            // exactly the interactors that were changed.
            var hack = interactors as WpfInteractor[] ?? interactors.ToArray();
            foreach (var interactor in hack)
            {
                interactor.DisableEventEffects();
            }
            return hack;
        }
    }
}
