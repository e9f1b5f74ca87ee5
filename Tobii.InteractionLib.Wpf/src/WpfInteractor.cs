/*
 * Wraps one FrameworkElement as an interactor. It binds to the element while it is loaded and
 * tracks its visibility and screen bounds. These values are folded into the interactor's checksum,
 * so any change marks the interactor as changed. Gaze behavior events are moved to the element's
 * dispatcher, where they set the HasGaze attached value, raise a routed event and then run any
 * element effects registered with the agent. The agent supplies the bounds providers, the effect
 * registry and the starting map of which effect events are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    public class WpfInteractor : Interactor
    {
        private readonly IWpfInteractorAgent _agent;
        private Rectangle _cachedBounds;
        private bool _isBoundToElement;
        private bool _elementIsVisible;

        /// <summary>
        /// Maps each event name to whether its element effects run. The setter stores a copy of the
        /// given dictionary, so later changes to the agent's map do not reach this interactor.
        /// </summary>
        internal Dictionary<string, bool>  EventEffectsEnabled
        {
            get
            {
                return _eventEffectsEnabled;
            }
            set
            {
                _eventEffectsEnabled = new Dictionary<string, bool>(value);
            }
        }
        private readonly List<object> _behaviorObserverKeys = new List<object>();
        private Dictionary<string, bool> _eventEffectsEnabled = new Dictionary<string,bool>();

        /// <summary>
        /// The order of steps matters. Handlers are attached before BindElement, so an element that
        /// is not yet loaded gets bound by OnElementLoaded later. Update runs last because it reads
        /// the bound flag that BindElement sets.
        /// </summary>
        public WpfInteractor(FrameworkElement element, IWpfInteractorAgent agent, string id = null) : base(id)
        {
            Element = element;
            _agent = agent;
            // The initial visibility is read here because IsVisibleChanged only reports later
            // changes.
            _elementIsVisible = Element.IsVisible;
            ParentId = Literals.RootId;

            Element.Loaded += OnElementLoaded;
            Element.Unloaded += OnElementUnloaded;
            Element.IsVisibleChanged += OnElementIsVisibleChanged;

            BindElement();
            SetupEventSubscriptions();
            EventEffectsEnabled = _agent.GetEnabledEventEffects();
            Update();
        }

       

        public FrameworkElement Element { get; private set; }
        public FrameworkElement TopLevelElement { get; private set; }

        public Rectangle CachedBounds
        {
            get
            {
                return _cachedBounds;
            }
            private set
            {
                // Equal bounds are ignored, so the checksum is invalidated only on a real change.
                if (_cachedBounds.Equals(value))
                {
                    return;
                }

                _cachedBounds = value;
                InvalidateChecksum();
            }
        }

        public override Rectangle GetBounds()
        {
            return CachedBounds;
        }

        public bool IsUnavailable
        {
            get
            {
                // True while the element is unloaded, not yet bound, or hidden.
                return !_isBoundToElement || !_elementIsVisible;
            }
        }

        public void SetIsEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        internal void SetIsDeleted(bool isDeleted)
        {
            IsDeleted = isDeleted;
        }

        protected override int GetAdditionalChecksumData()
        {
            // Mixes the base checksum with the bound flag, the bounds checksum and visibility. A
            // change to any of them changes the result.
            return (base.GetAdditionalChecksumData()*23 + _isBoundToElement.GetHashCode()*17 + _cachedBounds.GetChecksum()*17 + _elementIsVisible.GetHashCode()*17);
        }

        /// <summary>
        /// Recomputes the screen bounds of the bound element. An unbound interactor gets
        /// Rectangle.Empty.
        /// </summary>
        internal void Update()
        {
            if (!_isBoundToElement)
            {
                CachedBounds = Rectangle.Empty;
                return;
            }

            // Uses the agent's highest-precedence bounds provider that accepts this element's
            // runtime type. The double coordinates are narrowed to float.
            var rect = _agent.FindElementBoundsProvider(Element.GetType()).GetBounds(Element);
            CachedBounds = new Rectangle((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        /// <summary>
        /// Detaches from the element. It drops every behavior observer added by
        /// AddEventSubscriptions, unhooks the element handlers and unbinds.
        /// </summary>
        internal void Remove()
        {
            foreach (var key in _behaviorObserverKeys)
            {
                RemoveBehaviorObserver(key);
            }

            Element.Loaded -= OnElementLoaded;
            Element.Unloaded -= OnElementUnloaded;
            Element.IsVisibleChanged -= OnElementIsVisibleChanged;

            UnbindElement();
        }

        /// <summary>
        /// Work the base class wants on its domain thread is queued on the element's dispatcher.
        /// </summary>
        protected override void InvokeOnDomainThread(Action action)
        {
            InvokeOnElementAsync(action);
        }

        private void BindElement()
        {
            // The attached interactor is set even before the element loads, so GetInteractor finds
            // it right away.
            Element.SetInteractor(this);

            // An element that is not loaded has no top-level element or window handle yet. Binding
            // is retried from OnElementLoaded.
            if (!Element.IsLoaded)
            {
                return;
            }

            TopLevelElement = Element.GetTopLevelElement();

            if (TopLevelElement == null)
            {
                return;
            }
            
            // The window id is the decimal text of the top-level element's window handle.
            WindowId = TopLevelElement.GetWindowHandle().ToString();
            
            _isBoundToElement = true;

            InvalidateChecksum();
            _agent.NotifyInteractorBound(this);
        }

        private void UnbindElement()
        {
            // Only a bound interactor clears the attached property and notifies the agent, so
            // repeated unloads do nothing.
            if (!_isBoundToElement)
            {
                return;
            }

            Element.SetInteractor(null);
            
            _isBoundToElement = false;
            
            InvalidateChecksum();
            _agent.NotifyInteractorUnbound(this);
        }

        private void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            BindElement();
        }

        private void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            UnbindElement();
        }

        private void OnElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The new visibility comes from the event args; the checksum changes so the update is
            // picked up.
            _elementIsVisible = (bool) dependencyPropertyChangedEventArgs.NewValue;
            InvalidateChecksum();
        }

        internal void UpdateParentIdAndZ(string parentId, int z)
        {
            ParentId = parentId;
            Z = z;
        }

        public Task InvokeOnElementAsync(Action action)
        {
            return WpfInteractorAgent<WpfInteractor>.InvokeOnElementAsync(Element, action);
        }

        private void SetupEventSubscriptions()
        {
            // The event name must match the "HazGazeChanged" string used by
            // BehaviorEventHandlerExtensions.
            this.AddEventSubscriptions<GazeAwareBehavior>(
                new BehaviorEventSubscription<HasGazeChangedEventArgs>(this, "HazGazeChanged", Wpf.Behaviors.HasGazeChangedEvent, args =>
                {

                    // Null args count as no gaze.
                    var gaze = args != null && args.HasGaze;
                    Wpf.Behaviors.SetHasGaze(Element, gaze);

                    // This event will be routed using the *elements* Event Router. If we want multiple Interactors per element we need to change this.
                    Element.RaiseEvent(new HasGazeChangedRoutedEventArgs(gaze, this));
                })
            );
        }

        public WpfInteractor EnableEventEffects()
        {
            // Keys are copied to an array first so the values can be changed while looping. Only
            // names already in the map are turned on.
            foreach (var eventName in EventEffectsEnabled.Keys.ToArray())
            {
                SetEnableEventEffect(eventName, true);
            }

            return this;
        }

        public WpfInteractor DisableEventEffects()
        {
            foreach (var eventName in EventEffectsEnabled.Keys.ToArray())
            {

                SetEnableEventEffect(eventName, false);
            }

            return this;
        }

        /// <summary>
        /// Unknown event names are ignored. No new entry is ever added here.
        /// </summary>
        private void SetEnableEventEffect(string eventName, bool enabled)
        {
            if (_eventEffectsEnabled.ContainsKey(eventName))
            {
                EventEffectsEnabled[eventName] = enabled;
            }
        }

        /// <summary>
        /// Registers one observer under a new GUID key, which Remove later uses. Each time a
        /// behavior of TBehavior appears, every subscription gets a handler. When the behavior goes
        /// away, each handler is removed again using the key stored on the subscription.
        /// </summary>
        private void AddEventSubscriptions<TBehavior>(params BehaviorEventSubscription[] subscriptions) where TBehavior : EventHandlingBase, IBehavior
        {
            var key = Guid.NewGuid();
            _behaviorObserverKeys.Add(key);

            this.AddBehaviorObserver<TBehavior>(key, (behavior, isPresent) =>
            {
                if (isPresent)
                {
                    foreach (var subscription in subscriptions)
                    {
                        // The key returned by AddEventHandler is kept on the subscription so the
                        // matching RemoveEventHandler call can find the handler.
                        subscription.Key = behavior.AddEventHandler(subscription.EventName, (object args) =>
                        {
                            // Behavior events may arrive on any thread. The handler and the
                            // effects run on the element's dispatcher thread.
                            InvokeOnElementAsync(() =>
                            {
                                subscription.Handler.Invoke(args);

                                bool enabled;
                                // TryGetValue leaves enabled false for names missing from the map,
                                // so effects run only for names explicitly enabled.
                                EventEffectsEnabled.TryGetValue(subscription.EventName, out enabled);
                                if (enabled)
                                {   
                                    // The agent hands back a copied array, so effects can be
                                    // registered or removed while this loop runs.
                                    foreach(var effect in _agent.GetElementEventEffectsForEvent(subscription.EventName))
                                    {
                            
                                        effect.OnEvent(Element, args);
                                    }
                                }
                            });
                        });
                    }
                }
                else
                {
                    foreach (var subscription in subscriptions)
                    {
                        behavior.RemoveEventHandler(subscription.EventName, subscription.Key);
                    }
                }
            });
        }
    }
}
