/*
 * Keeps the interactors created for WPF elements, keyed by id, and answers rectangle queries by
 * hit testing each tracked top-level element on that element's own dispatcher. Binding and
 * unbinding an interactor update a reference counter for its top-level element and mark that
 * element as modified. The next query then first walks the element's visual tree again to refresh
 * parent ids and z order. A query returns the interactors under the rectangle, the ones found by
 * the previous query for the same top-level element, and the interactors deleted since the last
 * query, which are then forgotten.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Threading;

namespace Tobii.InteractionLib.Wpf
{
    public class WpfInteractorProvider<TWpfInteractor> : IInteractorProvider
        where TWpfInteractor : WpfInteractor
    {
        /// <summary>
        /// The id passed may be null; CreateInteractor has already tried the element's Name by
        /// then.
        /// </summary>
        public delegate TWpfInteractor CreateInteractorDelegate(FrameworkElement element, WpfInteractorAgent<TWpfInteractor> sender, string id = null);
        private readonly CreateInteractorDelegate _createInteractor;
        /// <summary>
        /// Every interactor made by CreateInteractor, keyed by Id; a duplicate id is rejected
        /// there.
        /// </summary>
        private readonly ConcurrentDictionary<string, TWpfInteractor> _wpfInteractors = new ConcurrentDictionary<string, TWpfInteractor>();
        /// <summary>
        /// Interactors removed or unbound since the last FindIntersectingAsync, guarded by
        /// _interactorDeletionLock and drained into the next query's result.
        /// </summary>
        private readonly HashSet<DeletedInteractor> _deletedInteractors = new HashSet<DeletedInteractor>();
        /// <summary>
        /// Top-level elements that queries visit; GetWindowRefCounter adds an entry, and a query
        /// removes it once its Count is zero.
        /// </summary>
        private readonly ConcurrentDictionary<FrameworkElement, WindowRefCounter> _topLevelElementRefCounters = new ConcurrentDictionary<FrameworkElement, WindowRefCounter>();
        /// <summary>
        /// Top-level elements whose interactor set changed; a query consumes the mark and
        /// recomputes parent ids and z order for that tree.
        /// </summary>
        private readonly HashSet<FrameworkElement> _topLevelElementsWithModifiedInteractorSet = new HashSet<FrameworkElement>();
        /// <summary>
        /// Serializes the copy-then-modify replacement of WindowRefCounter.InteractorIds.
        /// </summary>
        private readonly object _refCountLock = new object();
        private readonly object _interactorDeletionLock = new object();
        /// <summary>
        /// For each top-level element, the interactors its last query found under the rectangle;
        /// weak keys let closed windows be collected.
        /// </summary>
        private readonly ConditionalWeakTable<FrameworkElement, List<TWpfInteractor>> _interactorsWithBehavior = new ConditionalWeakTable<FrameworkElement, List<TWpfInteractor>>();

        public WpfInteractorProvider(CreateInteractorDelegate createInteractor)
        {
            _createInteractor = createInteractor;
        }

        Task<IEnumerable<IInteractor>> IInteractorProvider.FindIntersectingAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            return FindIntersectingAsync(rect, cancellationToken);
        }

        public virtual async Task<IEnumerable<IInteractor>> FindIntersectingAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            // Top-level elements are queried concurrently; a null set, for example when the
            // element lies outside the rectangle, is skipped.
            var toReturn =
                (await Task.WhenAll(
                    GetAllTopLevelElements()
                        .Select(topLevelElement =>
                            FindInteractorsInTopLevelElementAsync(topLevelElement, rect, cancellationToken))).ConfigureAwait(false))
                .Where(interactorSet => interactorSet != null).SelectMany(s => s);

            // The deleted set is copied into the result and cleared under the same lock, so each
            // deletion reaches at most one query.
            lock (_interactorDeletionLock)
            {
                if (_deletedInteractors.Any())
                {
                    toReturn = toReturn.Concat(_deletedInteractors.ToList());
                    _deletedInteractors.Clear();
                }
            }

            return toReturn.ToList();
        }

        public bool TryGet(string id, out IInteractor interactor)
        {
            return ((IDictionary)_wpfInteractors).TryGetValue(id, out interactor);
        }

        IEnumerable<FrameworkElement> GetAllTopLevelElements()
        {
            // A snapshot, so entries removed during a query do not disturb this enumeration.
            return _topLevelElementRefCounters.Keys.ToArray();
        }

        /// <summary>
        /// Carries the nearest enclosing interactor's id and the z value for that interactor's next
        /// interactor descendant.
        /// </summary>
        class ParentInteractorElementContext
        {
            public ParentInteractorElementContext(string parentId)
            {
                ParentId = parentId;
            }

            public string ParentId { get; private set; }
            public int CurrentChildZ { get; set; }
        }

        async Task<IEnumerable<IInteractor>> FindInteractorsInTopLevelElementAsync(FrameworkElement topLevelElement, Rectangle rect, CancellationToken cancellationToken)
        {
            if (topLevelElement.Dispatcher.HasShutdownStarted)
                return new IInteractor[] { };

            try
            {
                // The visual tree is read only on the element's dispatcher thread; a cancelled or
                // failed operation ends in the catch below.
                return await topLevelElement.Dispatcher.InvokeAsync(() =>
                {
                    // Remove returns true only when the element was marked, so the tree walk runs
                    // once per change.
                    if (_topLevelElementsWithModifiedInteractorSet.Remove(topLevelElement))
                    {
                        UpdateInteractorElementRelations(topLevelElement,
                            new ParentInteractorElementContext(Literals.RootId));
                    }

                    if (!TryFindElementsWithinQueryBounds(topLevelElement, rect,
                        out IEnumerable<FrameworkElement> elements))
                        return null;

                    // Get list of interactors for the elements that have one.
                    var interactorsInQueryBounds = elements
                        .Where(element => element.IsLoaded)
                        .Select(element => element.GetInteractor() as TWpfInteractor)
                        .Where(interactor => interactor != null && (interactor.Behaviors.Any() || Behaviors.GetIsOccluder(interactor.Element)))
                        .ToList();

                    // Combine list of interactors with the ones that have behaviors on the top-level element.
                    var interactorsWithBehavior = new HashSet<TWpfInteractor>(
                    _interactorsWithBehavior.GetOrCreateValue(topLevelElement));
                    // Filter out interactors that are in the list already.
                    interactorsWithBehavior.ExceptWith(interactorsInQueryBounds);

                    // ConditionalWeakTable.Add throws if the key already exists, so the old entry
                    // is removed first.
                    _interactorsWithBehavior.Remove(topLevelElement);
                        
                    // Only interactors hit this time are remembered. Example: the last query
                    // stored {A,B} and this one hits {B,C}; the result is B, C, A, and {B,C} is
                    // stored.
                    _interactorsWithBehavior.Add(topLevelElement, interactorsInQueryBounds.ToList());

                    interactorsInQueryBounds.AddRange(interactorsWithBehavior);

                    foreach (var interactor in interactorsInQueryBounds)
                    {
                        interactor.Update();
                    }

                    return interactorsInQueryBounds;
                }, DispatcherPriority.Normal, cancellationToken).Task.ConfigureAwait(false);
            }
            catch
            {
                // Any failure, including cancellation, yields an empty set, so one window cannot
                // fail the whole Task.WhenAll.
                return new IInteractor[] { };
            }
        }

        bool TryFindElementsWithinQueryBounds(FrameworkElement topLevelElement, Rectangle rect, out IEnumerable<FrameworkElement> elements)
        {
            elements = null;

            // Without a presentation source the element is not displayed, and PointFromScreen
            // would throw.
            if (PresentationSource.FromVisual(topLevelElement) == null)
            {
                return false;
            }

            // Zero means no bound interactors remain; the element is no longer tracked until
            // GetWindowRefCounter adds it again.
            if (GetWindowRefCounter(topLevelElement).Count == 0)
            {
                _topLevelElementRefCounters.TryRemove(topLevelElement, out _);
                return false;
            }

            // The content bounds are compared with the query rectangle in screen coordinates, then
            // the query rectangle is converted to element coordinates for hit testing.
            var contentBounds = topLevelElement.GetContentBounds();
            if (!contentBounds.IntersectsWith(new Rect(rect.X, rect.Y, rect.Width, rect.Height)))
            {
                return false;
            }

            // Example at 96 DPI: a screen rect at (100,50) of size 20x10, on a window whose origin
            // is at screen (80,40), becomes (20,10)-(40,20).
            var p1 = topLevelElement.PointFromScreen(new Point(rect.X, rect.Y));
            var p2 = topLevelElement.PointFromScreen(new Point(rect.X + rect.Width, rect.Y + rect.Height));
            var hitTestBounds = new Rect(p1, p2);

            var intersectedElements = new List<FrameworkElement>();

            // Elements are collected in the filter callback; the result callback only keeps the
            // walk going.
            VisualTreeHelper.HitTest(
                topLevelElement,
                d =>
                {
                    // Non-FrameworkElement visuals and hidden or zero-size elements are pruned
                    // together with their whole subtree.
                    if (!(d is FrameworkElement fe))
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    if (fe.Visibility != Visibility.Visible)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    if (fe.ActualHeight <= 0 || fe.ActualWidth <= 0)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    // The element itself is skipped, but its children are still visited.
                    if (!fe.IsHitTestVisible)
                        return HitTestFilterBehavior.ContinueSkipSelf;

                    intersectedElements.Add(fe);
                    return HitTestFilterBehavior.Continue;
                },
                r => HitTestResultBehavior.Continue,
                new GeometryHitTestParameters(new RectangleGeometry(hitTestBounds))
            );

            elements = intersectedElements;

            return true;
        }

        /// <summary>
        /// A new counter starts at zero with no ids. Creating it also marks the element as an
        /// occluder, which lets the query report that element's own interactor even without
        /// behaviors.
        /// </summary>
        WindowRefCounter GetWindowRefCounter(FrameworkElement element)
        {
            if (_topLevelElementRefCounters.TryGetValue(element, out var refCounter))
            {
                return refCounter;
            }
            refCounter = new WindowRefCounter();
            _topLevelElementRefCounters.TryAdd(element, refCounter);
            Behaviors.SetIsOccluder(element, true);
            return refCounter;
        }

        /// <summary>
        /// Depth-first walk in which each interactor gets the nearest interactor ancestor's id as
        /// its parent and the next z in that parent's sequence; its subtree starts a fresh context
        /// at z 0. Example: root holding interactors A then B, with C inside A, gives A (root,0), B
        /// (root,1) and C (A,0).
        /// </summary>
        void UpdateInteractorElementRelations(DependencyObject obj, ParentInteractorElementContext parentContext)
        {
            var fe = obj as FrameworkElement;
            if (fe != null)
            {
                if (fe.GetInteractor() is TWpfInteractor wpfInteractor)
                {
                    wpfInteractor.UpdateParentIdAndZ(parentContext.ParentId, parentContext.CurrentChildZ++);
                    parentContext = new ParentInteractorElementContext(wpfInteractor.Id);
                }
            }

            var childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                UpdateInteractorElementRelations(child, parentContext);
            }
        }


        /// <summary>
        /// Count changes through Interlocked, and InteractorIds is replaced by a modified copy, so
        /// a reader holding the old list sees it unchanged.
        /// </summary>
        class WindowRefCounter
        {
            public int Count;
            public List<string> InteractorIds = new List<string>();
        }

        /// <summary>
        /// The id is first removed from every counter that holds it, then added to the counter of
        /// the current top-level element. Example: an interactor moved from window W1 to W2 takes
        /// W1 from 1 to 0 and W2 from 0 to 1, and the next query drops W1.
        /// </summary>
        internal void NotifyInteractorBound(TWpfInteractor interactor)
        {
            foreach (var item in _topLevelElementRefCounters.Values)
            {
                if (item.InteractorIds.Contains(interactor.Id))
                {
                    Interlocked.Decrement(ref item.Count);

                    lock (_refCountLock)
                    {
                        item.InteractorIds = new List<string>(item.InteractorIds);
                        item.InteractorIds.Remove(interactor.Id);
                    }
                }
            }

            var refCounter = GetWindowRefCounter(interactor.TopLevelElement);
            lock (_refCountLock)
            {
                refCounter.InteractorIds = new List<string>(refCounter.InteractorIds);
                refCounter.InteractorIds.Add(interactor.Id);
            }
            Interlocked.Increment(ref refCounter.Count);
            _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
        }

        internal void NotifyInteractorUnbound(TWpfInteractor interactor)
        {
            // Only an interactor counted here is decremented and queued as deleted, so a second
            // unbind only marks the element again.
            var refCounter = GetWindowRefCounter(interactor.TopLevelElement);
            if (refCounter.InteractorIds.Contains(interactor.Id))
            {
                Interlocked.Decrement(ref refCounter.Count);
                lock (_refCountLock)
                {
                    refCounter.InteractorIds = new List<string>(refCounter.InteractorIds);
                    refCounter.InteractorIds.Remove(interactor.Id);
                }

                lock (_interactorDeletionLock)
                {
                    _deletedInteractors.Add(new DeletedInteractor(interactor));
                }
            }

            _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
        }

        protected internal TWpfInteractor CreateInteractor(FrameworkElement element, WpfInteractorAgent<TWpfInteractor> sender, string id = null)
        {
            // An explicit id wins; otherwise a non-empty Name is used, and if both are missing the
            // factory receives null.
            if (id == null && !string.IsNullOrEmpty(element.Name))
            {
                id = element.Name;
            }

            var interactor = _createInteractor(element, sender, id);
            // Throws, for example, for two elements with the same Name under one provider.
            if (!_wpfInteractors.TryAdd(interactor.Id, interactor))
            {
                throw new InvalidOperationException("Interactor already added to agent.");
            }
            return interactor;
        }

        protected internal void RemoveInteractor(FrameworkElement element)
        {
            var interactor = FindInteractor(element);
            if (interactor != null)
            {
                RemoveInteractor(interactor);
            }
        }

        protected internal void RemoveInteractor(TWpfInteractor interactor)
        {
            // The interactor is queued for the next query result before it leaves the id table, so
            // FindIntersectingAsync still reports it after TryGet stops finding it.
            interactor.SetIsDeleted(true);
            lock (_interactorDeletionLock)
            {
                _deletedInteractors.Add(new DeletedInteractor(interactor));
            }
            interactor.Remove();
            _wpfInteractors.TryRemove(interactor.Id, out _);
        }

        internal IEnumerable<TWpfInteractor> AddInteractorsFor(IEnumerable<FrameworkElement> elements, WpfInteractorAgent<TWpfInteractor> sender)
        {
            // Each dispatcher group runs on its own thread, inline when the caller already has
            // access; .Result blocks until all groups finish and rethrows a failure wrapped in
            // AggregateException.
            return Task.WhenAll(elements
                .GroupBy(element => element.Dispatcher)
                .Select(elementGroup => BeginInvokeOnDispatcherWithCheck(elementGroup.Key, () => elementGroup.Select(element => CreateInteractor(element, sender)).ToArray())))
                .Result
                .SelectMany(@set => @set)
                .ToArray();
        }

        internal TWpfInteractor FindInteractor(string interactorId)
        {
            _wpfInteractors.TryGetValue(interactorId, out var interactor);
            return interactor;
        }

        internal TWpfInteractor FindInteractor(FrameworkElement element)
        {
            // Blocks until the element's dispatcher answers, running inline when called on that
            // thread.
            return BeginInvokeOnDispatcherWithCheck(element.Dispatcher, () => element.GetInteractor() as TWpfInteractor).Result;
        }

        /// <summary>
        /// The returned task gets the operation's result or exception, whether the operation ran
        /// inline or was queued.
        /// </summary>
        protected static Task<TResult> BeginInvokeOnDispatcherWithCheck<TResult>(Dispatcher dispatcher, Func<TResult> operation)
        {
            var tcs = new TaskCompletionSource<TResult>();
            DispatchWithCheck(dispatcher, () =>
                TryCatchWithTaskCompletionSource(operation, tcs));
            return tcs.Task;
        }

        protected static void DispatchWithCheck(Dispatcher dispatcher, Action operation)
        {
            // Running inline on the dispatcher's own thread stops a caller that blocks on the task
            // from waiting on a queued item that its own thread would have to run.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(operation);
            }
            else
            {
                operation();
            }
        }

        /// <summary>
        /// Any exception from the operation is passed to the task, so the task always finishes.
        /// </summary>
        protected static void TryCatchWithTaskCompletionSource<TResult>(Func<TResult> operation, TaskCompletionSource<TResult> source)
        {
            try
            {
                var result = operation();
                source.SetResult(result);
            }
            catch (Exception ex)
            {
                source.SetException(ex);
            }
        }

        internal void Dispose()
        {
            // A snapshot list is needed because RemoveInteractor edits _wpfInteractors; the
            // DeletedInteractor entries these removals queue are then discarded by Clear.
            foreach (var interactor in _wpfInteractors.Select(kvp => kvp.Value).ToList())
            {
                RemoveInteractor(interactor);
            }
            Clear();
        }

        public void Clear()
        {
            // Make sure we don't hold any references to any wpf objects that are about to be removed.
            _wpfInteractors.Clear();
            lock (_deletedInteractors)
            {
                _deletedInteractors.Clear();
            }
        }
    }
}
