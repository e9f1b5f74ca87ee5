/*
 * Attaches eye-tracking interaction to WPF elements through attached properties, an attached
 * command and a routed event. Agents register themselves in a shared static set, and every
 * property callback asks those agents to find or create the element's interactor. When no agent
 * accepts the element yet, the callback subscribes to Loaded and runs again once the element is
 * loaded. Command binding adds a behavior observer keyed by command name, and that observer adds
 * or removes an event handler keyed by element and command name. Nothing is bound while running in
 * the designer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Tobii.InteractionLib.Wpf
{
    public static class Behaviors
    {
        /// <summary>
        /// Used as a thread-safe set: the value is always true and only the keys matter.
        /// Enumeration order of a ConcurrentDictionary is not defined, so when several agents could
        /// answer, which one answers first is not fixed.
        /// </summary>
        private static readonly ConcurrentDictionary<IWpfInteractorAgentXaml, bool> Agents = new ConcurrentDictionary<IWpfInteractorAgentXaml, bool>();

        internal static void AddAgent(IWpfInteractorAgentXaml agent)
        {
            // TryAdd ignores an agent that is already present, so registering twice still leaves
            // one entry.
            Agents.TryAdd(agent, true); 
        }

        internal static void RemoveAgent(IWpfInteractorAgentXaml agent)
        {
            // Removing an agent that was never added does nothing.
            Agents.TryRemove(agent, out bool _);
        }

        private static WpfInteractor FindInteractor(FrameworkElement element)
        {
            // Select is lazy, so agents are asked one at a time and the search stops at the first
            // non-null interactor. The result is null when no agents are registered or none knows
            // the element.
            return Agents.Select(agent => agent.Key.FindInteractor(element)).FirstOrDefault(i => i != null);
        }

        /// <summary>
        /// Existing interactors are looked up first, so an element that an agent already tracks is
        /// not given a second one. The result can still be null when every agent declines.
        /// </summary>
        private static WpfInteractor GetOrCreateInteractor(FrameworkElement element)
        {
            var interactor = FindInteractor(element);
            if (interactor == default)
            {
                interactor = Agents.Select(agent => agent.Key.AddInteractorFor(element)).FirstOrDefault(i => i != null);
            }

            return interactor;
        }

        /// <summary>
        /// Binds or unbinds one attached command. commandName keys the observer, behaviorEventName
        /// names the event on TBehavior, and createCommandParam turns the interactor and event args
        /// into the object passed to Execute.
        /// </summary>
        private static void BindAttachedCommand<TBehavior, TEventArgs>(FrameworkElement element, ICommand command, string commandName, string behaviorEventName, Func<WpfInteractor, TEventArgs, object> createCommandParam) where TBehavior : EventHandlingBase, IBehavior, new()
        {
            var interactor = GetOrCreateInteractor(element);
            if (interactor == null)
            {
                // Clearing a command before any interactor exists leaves nothing to remove, so no
                // Loaded handler is scheduled.
                if (command == null) return;

                // No agent takes the element before it is loaded, so binding waits for Loaded.
                RoutedEventHandler onLoaded = null;
                onLoaded = (d, _) =>
                {
                    // The handler unsubscribes itself before rebinding, so it runs once even if
                    // Loaded fires again. The recursive call subscribes again if there is still no
                    // interactor.
                    element.Loaded -= onLoaded;
                    BindAttachedCommand<TBehavior, TEventArgs>(element, command, commandName, behaviorEventName, createCommandParam);
                };
                element.Loaded += onLoaded;
                return;
            }

            var eventKey = Tuple.Create(element, commandName);    // Tuple element reference makes sure the removal in RemoveAttachedEventHandler works regardless of command instance

            if (command != null)
            {
                // A command set in place of an earlier one first drops that command's observer and
                // handler, which use the same keys.
                interactor.RemoveBehaviorObserver(commandName);
                interactor.GetBehavior<TBehavior>()?.RemoveEventHandler(behaviorEventName, eventKey);
                // The observer keeps the handler in step with the behavior: it is added when the
                // behavior is reported present and removed when it is reported absent.
                interactor.AddBehaviorObserver<TBehavior>(commandName, (behavior, isPresent) =>
                {
                    if (isPresent)
                    {
                        behavior.AddEventHandler<TEventArgs>(behaviorEventName, eventKey, args =>
                        {
                            // The parameter is built fresh for each event, so each Execute call
                            // sees that event's values.
                            var commandParam = createCommandParam(interactor, args);
                            // Execute is routed through the interactor's InvokeOnElementAsync
                            // rather than called inside the behavior's handler.
                            interactor.InvokeOnElementAsync(() => command.Execute(commandParam));
                        });
                    }
                    else
                    {
                        behavior.RemoveEventHandler(behaviorEventName, eventKey);
                    }
                });
            }
            else
            {
                // A null command removes both the observer and any handler under the same keys.
                // The behavior itself stays on the interactor.
                interactor.RemoveBehaviorObserver(commandName);
                var interactorBehavior = interactor.GetBehavior<TBehavior>();
                interactorBehavior?.RemoveEventHandler(behaviorEventName, eventKey);
            }
        }

        #region AttachedProperty: IsAllEventEffectsEnabled

        /// <summary>
        /// Because the default is true, the callback only runs once the value changes. Setting true
        /// on an element that never had false set causes no call.
        /// </summary>
        public static readonly DependencyProperty IsAllEventEffectsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsAllEventEffectsEnabled", typeof(bool), typeof(Behaviors), new FrameworkElementPropertyMetadata(defaultValue: true, OnIsEventEffectEnabledChanged));

        public static void SetIsAllEventEffectsEnabled(this FrameworkElement element, bool isEventEffectEnabled) => element.SetValue(IsAllEventEffectsEnabledProperty, isEventEffectEnabled);

        public static bool GetIsAllEventEffectsEnabled(this FrameworkElement element) => element.GetValue<bool>(IsAllEventEffectsEnabledProperty);

        private static void OnIsEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no interactor is created and no Loaded handler is added.
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // The current property value is read instead of e.NewValue, so a run deferred to
            // Loaded applies whatever value the element holds at that time.
            var isAllEventEffectsEnabled = GetIsAllEventEffectsEnabled(element);
            var interactor = GetOrCreateInteractor(element);
            if (interactor == null)
            {
                // No agent takes the element before it is loaded, so the setting is applied on Loaded.
                RoutedEventHandler onLoaded = null;
                onLoaded = (d, _) =>
                {
                    element.Loaded -= onLoaded;
                    // The deferred run passes the original change args. They matter only for the
                    // design-mode check, because the value is read from the element again.
                    OnIsEventEffectEnabledChanged(element, e);
                };
                element.Loaded += onLoaded;
                return;
            }

            if (isAllEventEffectsEnabled)
            {
                interactor.EnableEventEffects();
            }
            else
            {
                interactor.DisableEventEffects();
            }
        }

        #endregion

        #region AttachedProperty: IsGazeAware

        public static readonly DependencyProperty IsGazeAwareProperty = DependencyProperty.RegisterAttached(
            "IsGazeAware", typeof(bool), typeof(Behaviors), new FrameworkElementPropertyMetadata(defaultValue: false, OnIsGazeAwareChanged));

        public static void SetIsGazeAware(this FrameworkElement element, bool isGazeAware) => element.SetValue(IsGazeAwareProperty, isGazeAware);

        public static bool GetIsGazeAware(this FrameworkElement element) => element.GetValue<bool>(IsGazeAwareProperty);

        /// <summary>
        /// Setting true makes sure the gaze-aware behavior exists, creating the interactor if
        /// needed. Setting false only removes the behavior from an interactor that already exists.
        /// </summary>
        private static void OnIsGazeAwareChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            if (GetIsGazeAware(element))
            {
                var interactor = GetOrCreateInteractor(element);

                if (interactor != null)
                {
                    // The configuration callback is empty. The call is made only for
                    // WithGazeAware's own effect on the interactor.
                    interactor.WithGazeAware(behavior => { });
                }
                else
                {
                    RoutedEventHandler onLoaded = null;
                    onLoaded = (d, _) =>
                    {
                        // Here the interactor is fetched before unsubscribing. If it is still
                        // null, the null-conditional skips the call and no further retry is
                        // scheduled.
                        GetOrCreateInteractor(element)?.WithGazeAware(behavior => { });
                        element.Loaded -= onLoaded;
                    };
                    element.Loaded += onLoaded;
                }
            }
            else
            {
                // FindInteractor is used here, not GetOrCreateInteractor, so switching the
                // property off never creates an interactor just to remove a behavior.
                var interactor = FindInteractor(element);
                if (interactor == null) return;

                interactor.RemoveBehavior(Framework.BehaviorType.GazeAware);
            }
        }

        #endregion

        #region AttachedProperty: HasGaze

        /// <summary>
        /// Registered without a change callback, so setting this property triggers nothing in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty HasGazeProperty = DependencyProperty.RegisterAttached(
            name: "HasGaze", propertyType: typeof(bool), ownerType: typeof(Behaviors), defaultMetadata: new FrameworkPropertyMetadata(defaultValue: false));

        public static void SetHasGaze(this FrameworkElement element, bool hasGaze) => element.SetValue(HasGazeProperty, hasGaze);

        public static bool GetHasGaze(this FrameworkElement element) => element.GetValue<bool>(HasGazeProperty);

        #endregion

        #region AttachedProperty: HasGazeChangedCommand

        /// <summary>
        /// The metadata defaults to null and hands the new ICommand to the callback, which receives
        /// null when the property is cleared.
        /// </summary>
        public static readonly DependencyProperty HasGazeChangedCommandProperty = DependencyProperty.RegisterAttached(
            name: "HasGazeChangedCommand", propertyType: typeof(ICommand), ownerType: typeof(Behaviors), defaultMetadata: new AttachedCommandPropertyMetadata(OnHasGazeChangedCommandChanged));

        public static void SetHasGazeChangedCommand(this FrameworkElement element, ICommand hasGazeChangedCommand) => element.SetValue(HasGazeChangedCommandProperty, hasGazeChangedCommand);

        public static ICommand GetHasGazeChangedCommand(this FrameworkElement element) => element.GetValue<ICommand>(HasGazeChangedCommandProperty);

        private static void OnHasGazeChangedCommandChanged(FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Each gaze change becomes a HasGazeChangedArgs carrying args.HasGaze and the
            // interactor. The handler is keyed under the command name WPF.HasGazeChangedCommand.
            BindAttachedCommand<GazeAwareBehavior, HasGazeChangedEventArgs>(element, command, "WPF.HasGazeChangedCommand", "HazGazeChanged", (interactor, args) => new HasGazeChangedArgs(args.HasGaze, interactor));
        }

        #endregion

        #region AttachedEvent: HasGazeChanged

        /// <summary>
        /// Bubble routing carries the event from the raising element up through its ancestors.
        /// </summary>
        public static readonly RoutedEvent HasGazeChangedEvent = EventManager.RegisterRoutedEvent("HasGazeChanged", RoutingStrategy.Bubble, typeof(EventHandler<HasGazeChangedRoutedEventArgs>), typeof(Behaviors));

        public static void AddHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler) => element.AddHandler(HasGazeChangedEvent, handler);

        public static void RemoveHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler) => element.RemoveHandler(HasGazeChangedEvent, handler);

        #endregion

        #region AttachedProperty: IsOccluder

        public static readonly DependencyProperty IsOccluderProperty = DependencyProperty.RegisterAttached(
            "IsOccluder", typeof(bool), typeof(Behaviors), new FrameworkElementPropertyMetadata(defaultValue: false, OnIsOccluderChanged));

        public static void SetIsOccluder(this FrameworkElement element, bool isOccluder) => element.SetValue(IsOccluderProperty, isOccluder);

        public static bool GetIsOccluder(this FrameworkElement element) => element.GetValue<bool>(IsOccluderProperty);

        private static void OnIsOccluderChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Setting true only makes sure an interactor exists; no behavior is added.
            if (GetIsOccluder(element))
            {
                GetOrCreateInteractor(element);
                return;
            }

            var interactor = FindInteractor(element);
            if (interactor == null) return;

            // An interactor that still has any behavior is kept. For example, an element that is
            // both occluder and gaze-aware keeps its interactor when IsOccluder is cleared, and
            // only a behavior-less interactor is detached.
            if (interactor.Behaviors.Any()) return;

            FrameworkElementExtensions.SetInteractor(element, null);
        }

        #endregion
    }

    public class FrameworkElementEventArgs
    {
        public FrameworkElementEventArgs(FrameworkElement element)
        {
            Element = element;
        }

        public FrameworkElement Element { get; }
    }

    public class BehaviorCommandParameters
    {
        /// <summary>
        /// The protected constructor makes this a base for command parameter types that expose the
        /// interactor the event came from.
        /// </summary>
        protected BehaviorCommandParameters(WpfInteractor interactor)
        {
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; }
    }

    /// <summary>
    /// Adapts a FrameworkElement-typed callback to the DependencyObject callback WPF expects. The
    /// cast throws InvalidCastException if the property is set on a DependencyObject that is not a
    /// FrameworkElement.
    /// </summary>
    internal class FrameworkElementPropertyMetadata : FrameworkPropertyMetadata
    {
        public FrameworkElementPropertyMetadata(object defaultValue, Action<FrameworkElement, DependencyPropertyChangedEventArgs> onPropertyChanged)
            : base(defaultValue, (d, args) => onPropertyChanged((FrameworkElement)d, args))
        {
        }
    }

    internal class FrameworkElementPropertyMetadata<TFrameworkElement> : FrameworkElementPropertyMetadata
        where TFrameworkElement : FrameworkElement
    {
        public FrameworkElementPropertyMetadata(object defaultValue, Action<TFrameworkElement, DependencyPropertyChangedEventArgs> onPropertyChanged)
            : base(defaultValue, (element, args) => onPropertyChanged((TFrameworkElement)element, args))
        {
        }
    }

    /// <summary>
    /// Default value is null. The callback receives NewValue cast to ICommand, which is null when
    /// the command is cleared.
    /// </summary>
    internal class AttachedCommandPropertyMetadata : FrameworkElementPropertyMetadata
    {
        public AttachedCommandPropertyMetadata(Action<FrameworkElement, ICommand> onAttachedCommandChanged)
            : base(null, (element, args) => onAttachedCommandChanged(element, (ICommand)args.NewValue))
        {
        }
    }

    public class HasGazeChangedRoutedEventArgs : RoutedEventArgs
    {
        public HasGazeChangedRoutedEventArgs(bool hasGaze, WpfInteractor interactor)
        {
            // Setting RoutedEvent here lets the args be raised with RaiseEvent without the caller
            // setting the event.
            RoutedEvent = Behaviors.HasGazeChangedEvent;
            Interactor = interactor;
            HasGaze = hasGaze;
        }

        public WpfInteractor Interactor { get; }

        public bool HasGaze { get; set; }
    }

    public class HasGazeChangedArgs : BehaviorCommandParameters
    {
        public HasGazeChangedArgs(bool hasGaze, WpfInteractor interactor) : base(interactor)
        {
            HasGaze = hasGaze;
        }

        public bool HasGaze { get; set; }
    }
}
