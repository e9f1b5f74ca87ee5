/*
 * Pairs a named routed event with a handler that is always run through the interactor's
 * InvokeOnElementAsync rather than called directly. The generic subclass casts the untyped
 * argument to TArgs before calling its typed handler.
 */
using System;
using System.Windows;

namespace Tobii.InteractionLib.Wpf
{
    class BehaviorEventSubscription
    {
        public BehaviorEventSubscription(
            WpfInteractor interactor,
            string eventName,
            RoutedEvent routedEvent,
            Action<object> handler = null)
        {
            EventName = eventName;
            RoutedEvent = routedEvent;
            // A null handler becomes a no-op, so the wrapper below can call it without checking.
            handler = handler ?? (d => { });
            Handler = args =>
            {
                interactor.InvokeOnElementAsync(() => 
                    handler(args));
            };
        }

        public string EventName { get; private set; }
        public RoutedEvent RoutedEvent { get; private set; }
        public Action<object> Handler { get; private set; }

        public object Key { get; set; }
    }

    class BehaviorEventSubscription<TArgs> : BehaviorEventSubscription
    {
        public BehaviorEventSubscription(
            WpfInteractor interactor, 
            string eventName, 
            RoutedEvent routedEvent, 
            Action<TArgs> handler = null) : base(interactor, eventName, routedEvent, MakeHandler(handler))
        {
        }

        static Action<object> MakeHandler(Action<TArgs> handler)
        {
            if (handler == null)
                return d => { };
            else
                return args =>
                       {
                           // The cast throws if args is not a TArgs, or is null when TArgs is a
                           // value type.
                           handler((TArgs) args);
                       };
        }
    }
}
