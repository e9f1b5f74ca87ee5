using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on every item right away, not lazily, and returns the materialized array
        /// so the source is enumerated only once.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> items, Action<T> action)
        {
            var materializedItems = items as T[] ?? items.ToArray();
            foreach (var item in materializedItems)
            {
                action(item);
            }

            return materializedItems;
        }
        
        // Useful for configuring Interactors in an IInteractorTree implementing client.
        public static IEnumerable<T> ConfigureInteractor<T>(this IEnumerable<T> interactors, Action<T> action) where T : IInteractor
        {
            return interactors.Do(action);
        }

        // Same as above really..
        public static IEnumerable<T> ConfigureBehavior<T>(this IEnumerable<T> behaviors, Action<T> action) where T : IBehavior
        {
            return behaviors.Do(action);
        }

        // Useful for configuring Interactors in an IInteractorTree implementing client.
        public static T ConfigureInteractor<T>(this T interactor, Action<T> action) where T : IInteractor
        {
            action(interactor);
            return interactor;
        }

        // Same as above really..
        public static T ConfigureBehavior<T>(this T behavior, Action<T> action) where T : IBehavior
        {
            action(behavior);
            return behavior;
        }

        /// <summary>
        /// This is the same as the Scan method in the reactive extensions, but since we may not want
        /// a dependency on rx in all projects, we use this simple implementation.
        /// </summary>
        public static IEnumerable<U> Scan<T, U>(this IEnumerable<T> input, U state, Func<U, T, U> next)
        {
            foreach (var element in input)
            {
                state = next(state, element);
                yield return state;
            }
        }
    }
}
