/*
 * Connects a provider of WPF interactors to one Window. It creates, finds and removes interactors
 * for elements, moving creation onto each element's dispatcher. It tracks the window's screen
 * rectangle as the area to search for interactors. It holds two registries used by every
 * WpfInteractor: element event effects keyed by event name, and bounds providers chosen by element
 * type and precedence. A map of enabled effect events is handed to each interactor, which copies
 * it when it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Non-generic form for the common case where interactors are plain WpfInteractor instances.
    /// </summary>
    public class WpfInteractorAgent : WpfInteractorAgent<WpfInteractor>
    {
        public WpfInteractorAgent(WpfInteractorProvider<WpfInteractor> provider, Window window)
            : base(provider, window)
        {
        }
    }

    public class WpfInteractorAgent<TWpfInteractor> : ProviderInteractorAgent<WpfInteractorProvider<TWpfInteractor>>, IWpfInteractorAgentXaml, IWpfInteractorAgent
        where TWpfInteractor : WpfInteractor
    {
        private readonly Window _window;
        private Rectangle _windowRect = Rectangle.Empty;
        private readonly Dictionary<string, List<IElementEventEffect>> _elementEventEffects = new Dictionary<string, List<IElementEventEffect>>();
        private readonly Dictionary<string, bool> _eventEffectsEnabled = new Dictionary<string, bool>();
        private readonly List<IElementBoundsProvider> _elementBoundsProviders = new List<IElementBoundsProvider>();
        private readonly object _elementEventEffectsLock = new object();
        private readonly object _elementBoundsProvidersLock = new object();

        /// <summary>
        /// The base class gets null as its second argument; the window is kept here. The window
        /// rectangle stays Empty until the window first moves or resizes.
        /// </summary>
        public WpfInteractorAgent(WpfInteractorProvider<TWpfInteractor> provider, Window window)
            : base(provider, null)
        {
            _window = window;
            _window.LocationChanged += (win, ev) =>
            {
                // Screen rectangle of the window. It uses ActualWidth and ActualHeight, because Width
                // and Height are NaN when the window sizes itself and those properties are not set.
                var topLeft = _window.PointToScreen(new Point(0, 0));
                // Both corners are converted to screen coordinates, so the rectangle is in screen
                // space. For example, with corners at screen (100, 50) and (900, 650), the
                // rectangle is (100, 50, 800, 600).
                var bottomRight = _window.PointToScreen(new Point(_window.ActualWidth, _window.ActualHeight));
                _windowRect = new Rectangle((float)topLeft.X, (float)topLeft.Y, (float)(bottomRight.X - topLeft.X), (float)(bottomRight.Y - topLeft.Y));
            };

            _window.SizeChanged += (win, ev) =>
            {
                var topLeft = _window.PointToScreen(new Point(0, 0));
                // Uses the new size from the event args to get the bottom-right corner.
                var bottomRight = _window.PointToScreen(new Point(ev.NewSize.Width, ev.NewSize.Height));

                _windowRect = new Rectangle((float)topLeft.X, (float)topLeft.Y, (float)(bottomRight.X - topLeft.X), (float)(bottomRight.Y - topLeft.Y));
            };
            
            // Registers this agent with Behaviors before the default effects and bounds providers
            // are added.
            Behaviors.AddAgent(this);

            RegisterDefaultElementEventEffects();
            RegisterDefaultElementBoundsProviders();
        }

        public TWpfInteractor AddInteractorFor(FrameworkElement element)
        {
            // Creation runs on the element's dispatcher. On that thread it runs at once. From
            // another thread it is queued, and Result blocks until the dispatcher has run it. An
            // exception from CreateInteractor comes back through Result as an AggregateException.
            return BeginInvokeOnDispatcherWithCheck(element.Dispatcher, () => Provider.CreateInteractor(element, this)).Result;
        }

        WpfInteractor IWpfInteractorAgentXaml.AddInteractorFor(FrameworkElement element)
        {
            return BeginInvokeOnDispatcherWithCheck<WpfInteractor>(element.Dispatcher, delegate
            {
                // Elements outside this agent's window get no interactor and null is returned. The
                // window itself is accepted.
                if(Window.GetWindow(element) != _window&& element != _window)
                {
                    return null;
                }
                return  Provider.CreateInteractor(element, this);
            }).Result;
        }

        public TWpfInteractor FindInteractor(FrameworkElement element)
        {
            return Provider.FindInteractor(element);
        }

        WpfInteractor IWpfInteractorAgentXaml.FindInteractor(FrameworkElement element)
        {
            return Provider.FindInteractor(element);
        }

        public IEnumerable<TWpfInteractor> AddInteractorsFor(params FrameworkElement[] elements)
        {
            return AddInteractorsFor((IEnumerable<FrameworkElement>) elements);
        }

        public IEnumerable<TWpfInteractor> AddInteractorsFor(IEnumerable<FrameworkElement> elements)
        {
            return Provider.AddInteractorsFor(elements, this);
        }

        public IEnumerable<TWpfInteractor> FindInteractors(params FrameworkElement[] elements)
        {
            return FindInteractors(elements.AsEnumerable());
        }

        public IEnumerable<TWpfInteractor> FindInteractors(IEnumerable<FrameworkElement> elements)
        {
            // Elements without an interactor are dropped. The result is built into a list at once,
            // not left lazy.
            return elements.Select(FindInteractor).Where(interactor => interactor != null).ToList();
        }

        public void RemoveInteractor(FrameworkElement element)
        {
            RemoveInteractors(new[] {element});
        }

        public void RemoveInteractors(params FrameworkElement[] elements)
        {
            RemoveInteractors(elements.AsEnumerable());
        }

        /// <summary>
        /// Elements that have no interactor are skipped. Each one found is removed through the
        /// provider.
        /// </summary>
        public void RemoveInteractors(IEnumerable<FrameworkElement> elements)
        {
            foreach (var interactor in FindInteractors(elements))
            {
                Provider.RemoveInteractor(interactor);
            }
        }

        public TWpfInteractor FindInteractor(string interactorId)
        {
            return Provider.FindInteractor(interactorId);
        }

        public void Suspend()
        {
        }

        public void Resume()
        {
        }

        /// <summary>
        /// Returns null when no interactor has the given id.
        /// </summary>
        public FrameworkElement FindElement(string interactorId)
        {
            var interactor = FindInteractor(interactorId);

            if (interactor == null)
            {
                return null;
            }

            return interactor.Element;
        }

        public Task InvokeOnElementForInteractorAsync<TElement>(string interactorId, Action<TElement> action) where TElement : FrameworkElement
        {
            // The direct cast throws InvalidCastException when the element is not a TElement.
            var element = (TElement) FindElement(interactorId);

            if (element == null)
            {
                // An unknown id gives a task that is already complete, and the action never runs.
                return Task.FromResult<object>(null);
            }

            return InvokeOnElementAsync(element, () => action(element));
        }

        public static Task InvokeOnElementAsync(FrameworkElement  element, Action action)
        {
            // Dispatcher.InvokeAsync always queues the action, even from the dispatcher's own
            // thread. The returned task completes after the action runs.
            return element.Dispatcher.InvokeAsync(action).Task;
        }



        private void AddElementBoundsProvider(IElementBoundsProvider provider)
        {
            lock (_elementBoundsProvidersLock)
            {
                _elementBoundsProviders.Add(provider);
            }
        }

        /// <summary>
        /// Picks among providers whose ElementType is the element's type or a base of it. The one
        /// with the highest Precedense wins. For example, if two providers match with precedences 0
        /// and 1, the one with 1 is used. On a tie, OrderByDescending keeps the earlier-added one.
        /// It returns null when none match.
        /// </summary>
        IElementBoundsProvider IWpfInteractorAgent.FindElementBoundsProvider(Type elementType)
        {
            lock (_elementBoundsProvidersLock)
            {
                return _elementBoundsProviders.Where(provider => provider.ElementType.IsAssignableFrom(elementType))
                                              .OrderByDescending(provider => provider.Precedense)
                                              .FirstOrDefault();
            }
        }

        public WpfInteractorAgent<TWpfInteractor> EnableEventEffects()
        {
            // The keys are copied before looping so entries can be changed. Only names already in
            // the map are affected.
            foreach (var eventName in _eventEffectsEnabled.Keys.ToArray())
            {
                SetEnableEventEffect(eventName, true);
            }
            

            return this;
        }

        public WpfInteractorAgent<TWpfInteractor> DisableEventEffects()
        {
             foreach (var eventName in _eventEffectsEnabled.Keys.ToArray())
            {
                SetEnableEventEffect(eventName, false);
            }

            return this;
        }

        private void SetEnableEventEffect(string eventName, bool enabled)
        {
            if (_eventEffectsEnabled.ContainsKey(eventName))
            {
                _eventEffectsEnabled[eventName] = enabled;
            }
        }
       
        /// <summary>
        /// The list for an event name is created on first use. The same effect added twice is
        /// stored twice and runs twice per event.
        /// </summary>
        public void RegisterElementEventEffect(string eventName, IElementEventEffect effect)
        {
            lock (_elementEventEffectsLock)
            {
                List<IElementEventEffect> effects;

                if (!_elementEventEffects.TryGetValue(eventName, out effects))
                {
                    effects = new List<IElementEventEffect>();
                    _elementEventEffects.Add(eventName, effects);
                }

                effects.Add(effect);
            }
        }

        /// <summary>
        /// Removes one occurrence of the effect. An unknown event name is a no-op. An emptied list
        /// stays in the dictionary.
        /// </summary>
        public void UnregisterElementEventEffect(string eventName, IElementEventEffect effect)
        {
            lock (_elementEventEffectsLock)
            {
                List<IElementEventEffect> effects;

                if (!_elementEventEffects.TryGetValue(eventName, out effects))
                {
                    return;
                }

                effects.Remove(effect);
            }
        }

        IEnumerable<IElementEventEffect> IWpfInteractorAgent.GetElementEventEffectsForEvent(string eventName)
        {
            lock (_elementEventEffectsLock)
            {
                List<IElementEventEffect> effects;

                if (!_elementEventEffects.TryGetValue(eventName, out effects))
                {
                    effects = new List<IElementEventEffect>();
                }

                // Returns a copy taken under the lock, so callers can iterate without holding it.
                // Unknown names give an empty array.
                return effects.ToArray();
            }
        }

        Dictionary<string, bool> IWpfInteractorAgent.GetEnabledEventEffects()
        {
            // Returns the live dictionary, not a copy. WpfInteractor copies it through its
            // EventEffectsEnabled setter.
            return _eventEffectsEnabled;
        }

        public override Task<IEnumerable<IInteractor>> FindInteractorsAsync(Rectangle rect, CancellationToken cancellationToken)
        {
            // The search area is the window's screen rectangle tracked by the LocationChanged and
            // SizeChanged handlers. The rect passed in is not used for it.
            var windowRect = rect.Width == 0 ? _windowRect : _windowRect;
            return base.FindInteractorsAsync(windowRect, cancellationToken);
        }

        protected internal override bool TryGetInteractor(string id, out IInteractor interactor)
        {
            return Provider.TryGet(id, out interactor);
        }

        /// <summary>
        /// Walks the visual tree depth-first from obj. Each element that has an interactor passes
        /// that interactor's map down to its descendants.
        /// </summary>
        internal void UpdateInteractorChildrenEventEffects(DependencyObject obj, Dictionary<string, bool> eventEffectsEnabled)
        {
            var element = obj as FrameworkElement; if (element != null)
            {
                var interactor = element.GetInteractor();

                if (interactor != null)
                {
                    Console.WriteLine("Element Z: "+element.GetValue<int>(System.Windows.Controls.Panel.ZIndexProperty));
                    Console.WriteLine("Interactor Z: " + interactor.Z+", type: "+element.GetType()+", parent: "+interactor.ParentId);
                    foreach (var eventName in interactor.EventEffectsEnabled.Keys.ToArray())
                    {

                        Console.WriteLine("Eventname: " + eventName +", value = "+ interactor.EventEffectsEnabled[eventName]);
                    }

                    if (interactor.ParentId.Equals(Literals.RootId))
                    {
                        eventEffectsEnabled = interactor.EventEffectsEnabled;
                    }
                    else
                    {
                        eventEffectsEnabled = interactor.EventEffectsEnabled;
                    }
                }
            }
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (var i = 0; i < childCount; ++i)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                UpdateInteractorChildrenEventEffects(child, eventEffectsEnabled);
            }
        }

        void IWpfInteractorAgent.NotifyInteractorBound(WpfInteractor interactor)
        {
            // With as, an interactor that is not a TWpfInteractor reaches the provider as null.
            Provider.NotifyInteractorBound(interactor as TWpfInteractor);
        }

        void IWpfInteractorAgent.NotifyInteractorUnbound(WpfInteractor interactor)
        {
            Provider.NotifyInteractorUnbound(interactor as TWpfInteractor);
        }

        /// <summary>
        /// Runs the operation right away on the dispatcher thread, or queues it from any other
        /// thread. The task carries the result, or the exception thrown by the operation.
        /// </summary>
        protected static Task<TResult> BeginInvokeOnDispatcherWithCheck<TResult>(Dispatcher dispatcher, Func<TResult> operation)
        {
            // The task completes only after the operation has run, with either its result or its
            // exception.
            var source = new TaskCompletionSource<TResult>();

            // The try/catch wraps the operation on the dispatcher side, so a failure lands in the
            // task instead of on the dispatcher.
            DispatchWithCheck(dispatcher, () => TryCatchWithTaskCompletionSource(operation, source));

            return source.Task;
        }

        protected static void DispatchWithCheck(Dispatcher dispatcher, Action operation)
        {
            // CheckAccess is true on the dispatcher's own thread; there the operation runs inline,
            // and from other threads it is queued with BeginInvoke.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(operation);
            }
            else
            {
                operation();
            }
        }

        protected static void TryCatchWithTaskCompletionSource<TResult>(Func<TResult> operation, TaskCompletionSource<TResult> source)
        {
            try
            {
                // SetResult is reached only if the operation returns normally. A throw sets the
                // exception instead, so the task is completed exactly once.
                var result = operation();
                source.SetResult(result);
            }
            catch (Exception exception)
            {
                source.SetException(exception);
            }
        }

        /// <summary>
        /// All six default effects are registered under the "Activated" event name. The list order
        /// is the order they run for that event.
        /// </summary>
        private void RegisterDefaultElementEventEffects()
        {
             // Activated Effects

             RegisterElementEventEffects("Activated", 
                new ActivatableButtonClickEffect(), 
                new ActivatableExpanderToggleEffect(), 
                new ActivatableTabItemSelectEffect(),
                new ActivatableComboBoxDropDownEffect(),
                new ActivatableListBoxItemSelectEffect(),
                new ActivatableMenuItemClickEffect());
        }

        private void RegisterElementEventEffects(string eventName, params IElementEventEffect[] effects)
        {
            foreach (var effect in effects)
            {
                RegisterElementEventEffect(eventName, effect);
            }
        }

        /// <summary>
        /// Both default providers are registered here. FindElementBoundsProvider chooses between
        /// them by type match and precedence.
        /// </summary>
        private void RegisterDefaultElementBoundsProviders()
        {
            AddElementBoundsProvider(new FrameworkElementBoundsProvider());
            AddElementBoundsProvider(new ExpanderBoundsProvider());
        }

        protected override void Dispose(bool disposing)
        {
            // The provider is disposed only on an explicit Dispose, not during finalization.
            if (disposing)
            {
                Provider.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
