/*
 * Event arguments for gaze changes, plus fluent extension methods that subscribe callbacks to a
 * GazeAwareBehavior, filtered to gaze gained or gaze lost. Every subscription registers a fresh
 * handler and returns the behavior or collection for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Receives the id of the interactor whose gaze state changed.
    /// </summary>
    public delegate void BehaviorCallback(string interactorId);

    public sealed class HasGazeChangedEventArgs : BehaviorEventArgs
    {
        public HasGazeChangedEventArgs(string interactorId, bool hasGaze) : base(interactorId)
        {
            this.HasGaze = hasGaze;
        }

        public bool HasGaze { get; private set; }
    }

    public static class GazeAwareBehaviorExtensions
    {
        // Adds behavior for called when interactor gains gaze.
        public static GazeAwareBehavior HasGaze(this GazeAwareBehavior behavior, Action action)
        {
            // The parameterless action is wrapped, so the interactor id is ignored.
            return HasGaze(behavior, interactorId => { action(); });
        }

        // Adds behavior for called when interactor gains gaze.
        public static GazeAwareBehavior HasGaze(this GazeAwareBehavior behavior, BehaviorCallback action)
        {
            // Each call registers under a new Guid that is not kept, so repeated calls add
            // independent handlers and none can be removed through that key.
            behavior.AddHasGazeChangedEventHandler(Guid.NewGuid(), args =>
            {
                if (args.HasGaze)
                {
                    action(args.InteractorId);
                }
            });

            return behavior;
        }

        // Adds behavior for called when interactor gains gaze.
        public static IEnumerable<GazeAwareBehavior> HasGaze(this IEnumerable<GazeAwareBehavior> behaviors, BehaviorCallback action)
        {
            // A non-array sequence is copied to an array once, so a lazy input is enumerated a
            // single time and the returned sequence holds the same instances that were subscribed.
            var materializedBehaviors = behaviors as GazeAwareBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in materializedBehaviors)
            {
                behavior.HasGaze(action);
            }
            return materializedBehaviors;
        }

        // Adds behavior for called when interactor loses gaze.
        public static GazeAwareBehavior LostGaze(this GazeAwareBehavior behavior, Action action)
        {
            return LostGaze(behavior, interactorId => { action(); });
        }

        // Adds behavior for called when interactor looses gaze.
        public static GazeAwareBehavior LostGaze(this GazeAwareBehavior behavior, BehaviorCallback action)
        {
            behavior.AddHasGazeChangedEventHandler(Guid.NewGuid(), args =>
            {
                // Only the transition to HasGaze false reaches the callback.
                if (!args.HasGaze)
                {
                    action(args.InteractorId);
                }
            });

            return behavior;
        }

        // Adds behavior for called when interactor looses gaze.
        public static IEnumerable<GazeAwareBehavior> LostGaze(this IEnumerable<GazeAwareBehavior> behaviors, BehaviorCallback action)
        {
            var materializedBehaviors = behaviors as GazeAwareBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in materializedBehaviors)
            {
                behavior.LostGaze(action);
            }
            return materializedBehaviors;
        }
    }
}
