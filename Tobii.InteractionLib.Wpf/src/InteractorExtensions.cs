using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Helper methods for interactors.
    /// </summary>
    public static class InteractorExtensions
    {
        /// <summary>
        /// Get a behavior on the interactor given a specific behavior class.
        /// </summary>
        public static TBehavior GetBehavior<TBehavior>(this IInteractor interactor) where TBehavior : class, IBehavior
        {
            // Returns the first behavior assignable to TBehavior, so a base or interface type
            // matches any derived behavior. Returns null when none matches.
            return interactor.Behaviors.FirstOrDefault((behavior) => behavior is TBehavior) as TBehavior;
        }

        /// <summary>
        /// Gets a specified behavior on an interactor.
        /// </summary>
        public static IBehavior GetBehavior(this IInteractor interactor, BehaviorType type)
        {
            IBehavior behavior;
            // The success flag is dropped, so callers test the result for null instead.
            interactor.TryGetBehavior(type, out behavior);
            return behavior;
        }

        internal static TBehavior ModifyBehavior<TBehavior>(this IInteractor interactor, Action<TBehavior> action) where TBehavior : class, IBehavior
        {
            var behavior = interactor.GetBehavior<TBehavior>();
            // Returns null without running the action when the behavior is absent. The behavior is
            // never added here.
            if (behavior == null)
                return null;

            action(behavior);
            return behavior;
        }

        /// <summary>
        /// Add a <see cref="GazeAwareBehavior"/> to the interactor.
        /// </summary>
        public static GazeAwareBehavior WithGazeAware(this IMutableBehaviorsInteractor interactor)
        {
            // An existing GazeAwareBehavior is reused, so a repeated call does not add a second
            // one.
            return interactor.GetOrAdd<GazeAwareBehavior>();
        }

        /// <summary>
        /// Add a <see cref="GazeAwareBehavior"/> to each interactor.
        /// </summary>
        /// <returns>A collection of all added behaviors.</returns>
        public static IEnumerable<GazeAwareBehavior> WithGazeAware(this IEnumerable<IMutableBehaviorsInteractor> interactors)
        {
            return interactors.GetOrAdd<GazeAwareBehavior>();
        }

        /// <summary>
        /// Add a <see cref="GazeAwareBehavior"/> to the interactor.
        /// </summary>
        /// <param name="action">A action to perform using the behavior.</param>
        public static TInteractor WithGazeAware<TInteractor>(this TInteractor interactor, Action<GazeAwareBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactor.GetOrAdd<TInteractor, GazeAwareBehavior>(action);
        }

        /// <summary>
        /// Add a <see cref="GazeAwareBehavior"/> to each interactor.
        /// </summary>
        /// <param name="action">A action to perform using the behavior.</param>
        /// <returns>A collection of all interactors.</returns>
        public static IEnumerable<TInteractor> WithGazeAware<TInteractor>(this IEnumerable<TInteractor> interactors, Action<GazeAwareBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactors.GetOrAdd<TInteractor, GazeAwareBehavior>(action);
        }

        /// <summary>
        /// Add a behavior to each item in the collection if it does not already have it, then returns the behaviors.
        /// </summary>
        /// <typeparam name="TBehavior">The behavior type.</typeparam>
        /// <returns>A collection of all behaviors on the collection after it has been completed.</returns>
        public static IEnumerable<TBehavior> GetOrAdd<TBehavior>(this IEnumerable<IMutableBehaviorsInteractor> interactors) where TBehavior : class, IBehavior, new()
        {
            // ToList updates every interactor now. A lazy Select would add behaviors only when
            // enumerated, and again on every enumeration.
            return interactors.Select(interactor => interactor.GetOrAdd<TBehavior>()).ToList();
        }

        /// <summary>
        /// Add a behavior to an interactor if it does not already have it, then invokes the supplied <paramref name="action"/>.
        /// </summary>
        /// <typeparam name="TInteractor">The interactor type.</typeparam>
        /// <typeparam name="TBehavior">The behavior type.</typeparam>
        /// <param name="interactor">The interactor to invoke the <paramref name="action"/> on.</param>
        /// <param name="action">The action to invoke.</param>
        /// <returns>The supplied <paramref name="interactor"/> so that the <paramref name="action"/> can be changed.</returns>
        public static TInteractor GetOrAdd<TInteractor, TBehavior>(this TInteractor interactor, Action<TBehavior> action) where TInteractor : IMutableBehaviorsInteractor where TBehavior : class, IBehavior, new()
        {
            action(interactor.GetOrAdd<TBehavior>());
            return interactor;
        }

        /// <summary>
        /// Add a behavior to each item in the collection if it does not already have it, then invokes the supplied <paramref name="action"/> on each interactor.
        /// </summary>
        /// <typeparam name="TInteractor">The interactor type.</typeparam>
        /// <typeparam name="TBehavior">The behavior type.</typeparam>
        /// <param name="interactors">The interactors to invoke the <paramref name="action"/> on.</param>
        /// <param name="action">The action to invoke.</param>
        /// <returns>The supplied <paramref name="interactors"/> so that the <paramref name="action"/> can be changed.</returns>
        public static IEnumerable<TInteractor> GetOrAdd<TInteractor, TBehavior>(this IEnumerable<TInteractor> interactors, Action<TBehavior> action) where TInteractor : IMutableBehaviorsInteractor where TBehavior : class, IBehavior, new()
        {
            // Materialized once, so the interactors given behaviors are the same ones returned. An
            // array input is reused as is.
            var interactorsArray = interactors as TInteractor[] ?? interactors.ToArray();
            // Behaviors are added to all interactors before the action is applied to any of them.
            interactorsArray.Cast<IMutableBehaviorsInteractor>().GetOrAdd<TBehavior>().Do(action);
            return interactorsArray;
        }

        private static TBehavior GetOrAdd<TBehavior>(this IMutableBehaviorsInteractor interactor) where TBehavior : class, IBehavior, new()
        {
            var behavior = interactor.GetBehavior<TBehavior>();
            if (behavior == null)
            {
                // With Interactor, AddBehavior throws if a behavior of another class already uses
                // the same BehaviorType.
                behavior = new TBehavior();
                interactor.AddBehavior(behavior);
            }
            return behavior;
        }
    }
}
