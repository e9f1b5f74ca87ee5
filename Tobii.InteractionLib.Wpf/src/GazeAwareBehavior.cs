/*
 * Behavior that turns incoming events into HasGazeChanged notifications about an interactor's gaze
 * state, storing and raising handlers through the EventHandlingBase machinery under
 * HasGazeChangedToken.
 */
using System;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public class GazeAwareBehavior : EventHandlingBase, IBehavior
    {
        public event EventHandler<HasGazeChangedEventArgs> HasGazeChanged
        {
            add
            {
                // The caller's delegate is passed along with the wrapper, so the remove accessor,
                // given the same delegate, can target this registration.
                this.AddHasGazeChangedEventHandler(value, args =>
                {
                    // WpF event handlers expects a sender argument, we just use the behavior instance.
                    value(this, args);
                });
            }

            remove
            {
                this.RemoveHasGazeChangedEventHandler(value);
            }
        }

        BehaviorType IBehavior.BehaviorType
        {
            get { return BehaviorType.GazeAware; }
        }

        void IBehavior.HandleEvent(string interactorId, IBehaviorEvent behaviorEvent)
        {
            this.HandleEvent(interactorId, behaviorEvent);
        }

        private void HandleEvent(string interactorId, IBehaviorEvent behaviorEvent)
        {
            var state = behaviorEvent as GazeAwareBehaviorEvent;
            // A null event, or one that is not a GazeAwareBehaviorEvent, counts as HasGaze false,
            // so subscribers see a gaze loss.
            this.HandleGazeChangedEvent(interactorId, state != null && state.HasGaze);
        }

        private void HandleGazeChangedEvent(string interactorId, bool hasGaze)
        {
            this.RaiseEvent(HasGazeChangedToken, new HasGazeChangedEventArgs(interactorId, hasGaze));
        }

        bool IBehavior.IsEnabled
        {
            get { return IsEnabled; }
        }

        private static bool IsEnabled { get { return true; } }

        public const string HasGazeChangedToken = "HazGazeChanged";

        bool _hasCachedChecksum;
        int _cachedChecksum = 17;

        /// <summary>
        /// The checksum depends only on BehaviorType, so every GazeAwareBehavior yields the same
        /// value regardless of its handlers; it is computed once and then cached.
        /// </summary>
        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                _cachedChecksum = 23 * 17 + ((IBehavior)this).BehaviorType.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }
    }
}
