using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// An implementation of <see cref="IInteractor"/>.
    /// </summary>
    public abstract class Interactor : InteractorBase, IMutableBehaviorsInteractor
    {
        /// <summary>
        /// Holds at most one behavior per BehaviorType.
        /// </summary>
        private readonly ConcurrentDictionary<BehaviorType, IBehavior> _behaviors = new ConcurrentDictionary<BehaviorType, IBehavior>();

        /// <summary>
        /// Creates an instance of the <see cref="Interactor"/> class.
        /// </summary>
        /// <param name="id">The id of the interactor. If Id is null then an Id will be generated.</param>
        protected Interactor(string id) : base(id)
        {
        }

        /// <summary>
        /// Gets an enumerable of behaviors linked to the interactor.
        /// </summary>
        public override IEnumerable<IBehavior> Behaviors { get { return _behaviors.Select((item) => item.Value); } }

        /// <summary>
        /// Tries to get the behavior of the specified behavior type.
        /// </summary>
        /// <param name="behaviorType">The type of the behavior to get.</param>
        /// <param name="behavior">The behavior (out variable).</param>
        /// <returns>True if the interactor has the specific behavior, else false.</returns>
        public override bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior)
        {
            return _behaviors.TryGetValue(behaviorType, out behavior);
        }

        /// <summary>
        /// Adds a behavior to the interactor.
        /// </summary>
        /// <param name="behavior">The behavior type to add.</param>
        public virtual void AddBehavior(IBehavior behavior)
        {
            // A second behavior with the same BehaviorType throws and leaves the existing one in
            // place.
            if (!_behaviors.TryAdd(behavior.BehaviorType, behavior))
            {
                throw new InvalidOperationException("Behavior type already exist.");
            }

            // Observers cast the args to Tuple<IBehavior, bool>, where true means added.
            RaiseEvent("BehaviorChanged", Tuple.Create(behavior, true));

            InvalidateChecksum();
        }

        /// <summary>
        /// Removes a behavior from the interactor.
        /// </summary>
        /// <param name="behaviorType">The behavior type to remove.</param>
        public virtual void RemoveBehavior(BehaviorType behaviorType)
        {
            IBehavior previousBehavior;
            if (_behaviors.TryRemove(behaviorType, out previousBehavior))
            {
                // Raised only when a behavior was actually removed; false means removed.
                RaiseEvent("BehaviorChanged", Tuple.Create(previousBehavior, false));
            }

            InvalidateChecksum();
        }

        /// <summary>
        /// Add an observer that observes changes in the interactor behaviors.
        /// </summary>
        /// <typeparam name="TBehavior">The behavior type. Observer will be invoked for only changes in this type of behavior.</typeparam>
        /// <param name="key">A unique key of the observer. Used for removing store purpose, can not be null.</param>
        /// <param name="behaviorChanged">The observer function.</param>
        protected internal void AddBehaviorObserver<TBehavior>(object key, Action<TBehavior, bool> behaviorChanged)
            where TBehavior : class, IBehavior
        {
            // Only behaviors of TBehavior or derived types reach the observer; the "as" cast
            // filters out others.
            AddEventHandler("BehaviorChanged", key,
                args =>
                {
                    var behaviorInfo = (Tuple<IBehavior, bool>)args;
                    var behavior = behaviorInfo.Item1 as TBehavior;
                    if (behavior == null)
                    {
                        return;
                    }

                    behaviorChanged(behavior, behaviorInfo.Item2);
                });

            // An existing behavior is reported as added right after subscribing, so the observer
            // sees the current state without waiting for a change.
            var currentBehavior = this.GetBehavior<TBehavior>();
            if (currentBehavior == null)
            {
                return;
            }

            behaviorChanged(currentBehavior, true);
        }

        /// <summary>
        /// Removes an observer that observes changes in the interactor behaviors.
        /// </summary>
        /// <param name="key">A unique key of the observer. Used for removing store purpose, can not be null.</param>
        protected internal void RemoveBehaviorObserver(object key)
        {
            RemoveEventHandler("BehaviorChanged", key);
        }

        protected override int GetAdditionalChecksumData()
        {
            // Seed 17 and multiplier 23. With no behaviors, the result is 17.
            var behaviorsChecksum = 17;
            foreach (var behavior in _behaviors.Values)
            {
                behaviorsChecksum = behaviorsChecksum * 23 + behavior.GetChecksum();
            }
            return behaviorsChecksum;
        }
    }
}
