using System;
using System.Collections.Generic;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// The base interactor (with min-implementation).
    /// </summary>
    public abstract class InteractorBase : EventHandlingBase, IInteractor
    {
        private string _parentId;
        private string _windowId;
        private double _z;
        private bool _isDeleted;
        /// <summary>
        /// Interactors are enabled by default.
        /// </summary>
        private bool _isEnabled = true;
        private IMask _mask;

        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        private static readonly Rectangle DisabledBounds = new Rectangle { X = Single.PositiveInfinity, Y = Single.PositiveInfinity, Width = 1.0f, Height = 1.0f };

        /// <summary>
        /// Returns the bounds of the interactor.
        /// </summary>
        /// <returns>The bounds of the interactor.</returns>
        public abstract Rectangle GetBounds();

        /// <summary>
        /// Gets a collection of the behaviors linked to the interactor.
        /// </summary>
        public abstract IEnumerable<IBehavior> Behaviors { get; }

        /// <summary>
        /// Tries to get the behavior of the specified behavior type.
        /// </summary>
        /// <param name="behaviorType">The type of the behavior to get.</param>
        /// <param name="behavior">The behavior (out variable).</param>
        /// <returns>True if the interactor has the specific behavior, else false.</returns>
        public abstract bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior);

        /// <summary>
        /// Creates an instance of the <see cref="InteractorBase"/> class.
        /// </summary>
        /// <param name="id">The id of the interactor. If Id is null then an Id will be generated.</param>
        protected InteractorBase(string id)
        {
            // A null id gets a new Guid in "D" format: 32 hex digits in hyphenated groups.
            Id = id ?? Guid.NewGuid().ToString("D");
        }

        /// <summary>
        /// The unique Id of the interactor.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The Id of the parent interactor.
        /// </summary>
        public string ParentId
        {
            get { return _parentId; }
            protected set
            {
                // Null or empty values are ignored, so once set, a parent Id cannot be cleared
                // through this setter.
                if (String.IsNullOrEmpty(value) || value.Equals(_parentId))
                {
                    return;
                }

                _parentId = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// The Id of the window the interactor is rendered in.
        /// </summary>
        public string WindowId
        {
            get { return _windowId; }
            protected set
            {
                if (value == _windowId)
                {
                    return;
                }

                _windowId = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Monotonically increasing z-index coordinate for the interacor if it has depth.
        /// </summary>
        public double Z
        {
            get { return _z; }
            protected set
            {
                // There is no equality check, so even setting the same Z clears the cached
                // checksum.
                _z = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Whether or not the interactor has been (globally) deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return _isDeleted; }
            protected set
            {
                if (value == _isDeleted)
                {
                    return;
                }
                _isDeleted = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// Whether or not the interactor is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            protected set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// 3d depth points in the radial area starting at the bounds' top left closing counter clockwise.
        /// </summary>
        public IMask Mask
        {
            get { return _mask; }
            protected set
            {
                // This compares references, so a different mask instance with equal data still
                // clears the checksum.
                if (value == _mask)
                {
                    return;
                }
                _mask = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// The mathematical assumed bounds of the radial.
        /// </summary>
        public Rectangle? MaskBounds { get; protected set; }

        void IInteractor.HandleEvent(InteractionEvent interactionEvent)
        {
            HandleEvent(interactionEvent);
        }

        /// <summary>
        /// Handles an incoming event.
        /// </summary>
        /// <param name="interactionEvent">The event to handle.</param>
        protected virtual void HandleEvent(InteractionEvent interactionEvent)
        {
            // Behavior events without a matching behavior on this interactor are skipped. A null
            // BehaviorEvents list throws.
            foreach (var behaviorEvent in interactionEvent.BehaviorEvents)
            {
                IBehavior behavior;
                if (TryGetBehavior(behaviorEvent.EventType, out behavior))
                {
                    behavior.HandleEvent(Id, behaviorEvent);
                }
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (_hasCachedChecksum)
            {
                return _cachedChecksum;
            }

            // Uses the same 391/23 combine as Mask. It depends on string hash codes, so compare
            // checksums only within one process.
            _cachedChecksum = 391 + Id.GetHashCode();

            // A null parent or window Id adds no term.
            if (_parentId != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _parentId.GetHashCode();
            }

            if (_windowId != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _windowId.GetHashCode();
            }

            _cachedChecksum = _cachedChecksum * 23 + _z.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isDeleted.GetHashCode();
            _cachedChecksum = _cachedChecksum * 23 + _isEnabled.GetHashCode();

            // Subclass data and bounds are captured only when the cache is rebuilt, so subclasses
            // must call InvalidateChecksum when that state changes.
            _cachedChecksum = _cachedChecksum * 23 + GetAdditionalChecksumData();

            _cachedChecksum = _cachedChecksum * 23 + GetBounds().GetChecksum();

            if (_mask != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + _mask.GetChecksum();
            }
            if (MaskBounds != null)
            {
                _cachedChecksum = _cachedChecksum * 23 + MaskBounds.GetValueOrDefault().GetChecksum();
            }

            // Behaviors are combined in enumeration order, so the result depends on that order as
            // well as on their contents.
            foreach (var behavior in Behaviors)
            {
                _cachedChecksum = _cachedChecksum * 23 + behavior.GetChecksum();
            }

            _hasCachedChecksum = true;

            return _cachedChecksum;
        }

        /// <summary>
        /// Gets additional checksum data.
        /// </summary>
        protected virtual int GetAdditionalChecksumData()
        {
            return 0;
        }

        /// <summary>
        /// Invalidates the cached checksum, forcing GetChecksum to recalculate it.
        /// </summary>
        protected void InvalidateChecksum()
        {
            _hasCachedChecksum = false;
        }
    }
}
