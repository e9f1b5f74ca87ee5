using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Baseclass for interactor repositories.
    /// </summary>
    /// <typeparam name="TInteractor">The interactor specific to the repository.</typeparam>
    public class InteractorRepository<TInteractor> : IInteractorRepository<TInteractor>
        where TInteractor : class, ICachedBoundsInteractor
    {
        /// <summary>
        /// All active and inactive interactors registered in the repository.
        /// <seealso cref="DeletedInteractors"/>
        /// </summary>
        protected readonly ConcurrentDictionary<string, TInteractor> Interactors = new ConcurrentDictionary<string, TInteractor>();

        /// <summary>
        /// Recently deleted interactors to be serialized to the engine with a dirty flag.
        /// </summary>
        protected readonly ConcurrentQueue<TInteractor> DeletedInteractors = new ConcurrentQueue<TInteractor>();

        /// <inheritdoc/>
        public virtual void Add(TInteractor interactor)
        {
            // Id is the key, so a second interactor with the same Id throws here before any
            // handlers are attached.
            if (!Interactors.TryAdd(interactor.Id, interactor))
            {
                throw new InvalidOperationException("Interactor already in repository.");
            }

            interactor.SetIsDeleted(false);

            // Subscribing only after a successful add means a rejected duplicate never gets these
            // handlers.
            interactor.CachedBoundsChanged += SetDirtyBounds;
            interactor.AnyDataChanged += SetDirtyData;
        }

        /// <inheritdoc/>
        public virtual void Remove(string interactorId)
        {
            // An unknown id is a no-op.
            if (Interactors.TryRemove(interactorId, out var interactor))
            {
                // Marking and queueing lets the next collection report the removal once, so the
                // engine can drop it.
                interactor.SetIsDeleted(true);
                DeletedInteractors.Enqueue(interactor);
                // Unsubscribe so later changes on the removed interactor no longer mark it dirty.
                interactor.CachedBoundsChanged -= SetDirtyBounds;
                interactor.AnyDataChanged -= SetDirtyData;
            }
        }

        /// <summary>
        /// Find all interactors within a specified rectangle. Used for fast queries in large repositories.
        /// If a repository does not support spatial queries it will return ALL interactors.
        /// </summary>
        /// <remarks>
        /// Interactor bounds are cached which means they must have notified by events to be handled updated.
        /// </remarks>
        /// <param name="rect">Bounds to query within.</param>
        /// <param name="cancellationToken">A cancellation token to reliably cancel the query.</param>
        /// <returns>A set of interactors from the repo within bounds.</returns>
        Task<IEnumerable<IInteractor>> IInteractorProvider.FindIntersectingAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            return FindIntersectingAsync(rect, cancellationToken);
        }

        /// <summary>
        /// <inheritdoc cref="IInteractorProvider.FindIntersectingAsync"/>
        /// </summary>
        protected virtual async Task<IEnumerable<IInteractor>> FindIntersectingAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            // Completes synchronously. Deleted interactors are appended whatever the rect, so
            // removals are reported even outside the queried bounds.
            return CollectInteractors(interactor => interactor.CachedBounds.OverlapsWithRect(rect));
        }

        /// <inheritdoc/>
        public bool TryGet(string id, out IInteractor interactor)
        {
            return ((IDictionary)Interactors).TryGetValue<IInteractor>(id, out interactor);
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // Each active interactor is removed and queued, so the next collection reports the
            // removals; earlier queued deletions stay as well.
            foreach (var interactorId in Interactors.Keys)
            {
                Remove(interactorId);
            }

            Interactors.Clear();
        }

        /// <summary>
        /// All interactors that match a predicate.
        /// </summary>
        /// <param name="predicate">Query predicate.</param>
        public IEnumerable<TInteractor> Find(Func<TInteractor, bool> predicate)
        {
            // Lazy query: it is evaluated on each enumeration and sees adds and removes made
            // meanwhile.
            return Interactors.Select(pair => pair.Value).Where(predicate);
        }

        /// <summary>
        /// Return all interactors and remove dirty bounds.
        /// </summary>
        /// <param name="predicate">Predicate for whether to include each interactor (not including deleted interactors).</param>
        /// <returns>Found interactors.</returns>
        protected IEnumerable<IInteractor> CollectInteractors(Func<TInteractor, bool> predicate)
        {
            var result = new List<ICachedBoundsInteractor>();

            // With a null predicate, only the queued deleted interactors are returned.
            if (predicate != null)
            {
                result.AddRange(Interactors.Select(kvp => kvp.Value).Where(predicate));
            }

            // Draining the queue means each deleted interactor is returned by exactly one
            // collection; concurrent callers split the queue between them.
            while (DeletedInteractors.TryDequeue(out var deletedInteractor))
            {
                deletedInteractor.SetIsDeleted(true);
                result.Add(deletedInteractor);
            }

            return result;
        }

        void IInteractorRepository.Add(IInteractor interactor)
        {
            // A wrong interactor type gets an ArgumentException instead of an invalid cast further
            // in.
            var typedInteractor = interactor as TInteractor;
            if (typedInteractor == null)
            {
                throw new ArgumentException($"Interactor needs to be of type {typeof(TInteractor)}.", nameof(interactor));
            }

            Add(typedInteractor);
        }

        IEnumerable<IInteractor> IInteractorRepository.Find(Func<IInteractor, bool> predicate)
        {
            return Find(predicate);
        }

        private void SetDirtyBounds(object source, EventArgs eventArgs)
        {
            // The cast throws if the event is raised with a sender that is not a TInteractor.
            SetDirtyBounds((TInteractor) source);
        }

        private void SetDirtyData(object source, EventArgs eventArgs)
        {
            SetDirtyData((TInteractor) source);
        }

        /// <summary>
        /// Dirty bounds are used to filter the number of interactors sent in gaze point queries.
        /// Bounds should not be set dirty unless they really change as this may result in unnecessary iteration.
        /// </summary>
        /// <param name="interactor">The interactor whose bounds are dirty.</param>
        protected virtual void SetDirtyBounds(TInteractor interactor)
        {
            // A bounds change counts as a data change, so an override of SetDirtyData alone also
            // sees moved interactors.
            SetDirtyData(interactor);
        }

        /// <summary>
        /// Dirty interactors are re-sent to the engine for processing.
        /// </summary>
        /// <param name="interactor">The interactor whose data is dirty.</param>
        protected virtual void SetDirtyData(TInteractor interactor)
        {
        }
    }
}
