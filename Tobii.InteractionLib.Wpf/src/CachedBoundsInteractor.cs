using System;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// An interactor whose bounds are cached.
    /// </summary>
    public abstract class CachedBoundsInteractor : Interactor, ICachedBoundsInteractor
    {
        /// <summary>
        /// Only the constructor and SetCachedBounds write this field, and GetBounds returns it as
        /// is.
        /// </summary>
        private Rectangle _cachedBounds;

        private event EventHandler PrivateCachedBoundsChanged;

        /// <summary>
        /// Occurs when the bounds of the interactor has changed.
        /// </summary>
        event EventHandler ICachedBoundsInteractor.CachedBoundsChanged
        {
            add { PrivateCachedBoundsChanged += value; }
            remove { PrivateCachedBoundsChanged -= value; }
        }

        private event EventHandler PrivateAnyDataChanged;

        /// <summary>
        /// Occurs when any data of the interactors has changed.
        /// </summary>
        event EventHandler ICachedBoundsInteractor.AnyDataChanged
        {
            add { PrivateAnyDataChanged += value; }
            remove { PrivateAnyDataChanged -= value; }
        }

        /// <summary>
        /// Creates an instance of the <see cref="CachedBoundsInteractor"/> class with the specified bounds.
        /// </summary>
        /// <param name="bounds">The bounds of the interactor.</param>
        /// <param name="id">The Id of the interactor.</param>
        protected CachedBoundsInteractor(Rectangle bounds, string id) : base(id)
        {
            _cachedBounds = bounds;

            // Any behavior added or removed is also reported to AnyDataChanged listeners. The
            // returned key is not kept, so this subscription lasts as long as the object.
            AddEventHandler("BehaviorChanged", (changedInteractor) => { this.RaiseAnyDataChanged(); });
        }

        /// <summary>
        /// The bounds of the interactor.
        /// </summary>
        public Rectangle CachedBounds
        {
            get { return _cachedBounds; }
        }

        /// <summary>
        /// Returns the bounds of the interactor.
        /// </summary>
        /// <returns>The bounds of the interactor.</returns>
        public sealed override Rectangle GetBounds()
        {
            // Sealed so subclasses cannot bypass the cache. The checksum in InteractorBase reads
            // the bounds through this method.
            return _cachedBounds;
        }

        void ICachedBoundsInteractor.SetIsDeleted(bool isDeleted)
        {
            // AnyDataChanged is raised even when the value is unchanged and the setter returns
            // early.
            IsDeleted = isDeleted;
            RaiseAnyDataChanged();
        }

        /// <summary>
        /// Updates the cached bounds.
        /// </summary>
        /// <param name="bounds">The new bounds.</param>
        protected void SetCachedBounds(Rectangle bounds)
        {
            // Equal bounds return here, so a no-op update neither clears the checksum nor raises
            // events.
            if (_cachedBounds.Equals(bounds))
            {
                return;
            }

            _cachedBounds = bounds;
            // The checksum is cleared before the events, so handlers that read it get one computed
            // from the new bounds.
            InvalidateChecksum();

            RaiseCachedBoundsChanged();
            RaiseAnyDataChanged();
        }

        private void RaiseCachedBoundsChanged()
        {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null reference.
            var handler = PrivateCachedBoundsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the AnyDataChanged event.
        /// </summary>
        protected void RaiseAnyDataChanged()
        {
            var handler = PrivateAnyDataChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
