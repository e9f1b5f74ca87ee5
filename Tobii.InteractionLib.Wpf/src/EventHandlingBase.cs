using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// A base class that provides mechanisms for handling events.
    /// </summary>
    public abstract class EventHandlingBase
    {
        /// <summary>
        /// Maps an event name to its handlers, each keyed by a subscription key. All access goes
        /// through the lock because Dictionary is not thread-safe.
        /// </summary>
        private readonly Dictionary<string, EventHandlerRegistry> _eventHandlerRegistries = new Dictionary<string, EventHandlerRegistry>();
        private readonly object _eventHandlerRegistriesLock = new object();

        protected internal void AddEventHandler(string eventName, object key, Action<object> handler)
        {
            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry eventHandlerRegistry;
                if (!_eventHandlerRegistries.TryGetValue(eventName, out eventHandlerRegistry))
                {
                    eventHandlerRegistry = new EventHandlerRegistry();
                    _eventHandlerRegistries.Add(eventName, eventHandlerRegistry);
                }

                // Keys are unique per event name. Reusing one throws instead of replacing the
                // existing handler.
                if (eventHandlerRegistry.ContainsKey(key))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Subscription with key: {0} for event: {1} already exist.", key, eventName));
                }

                eventHandlerRegistry.Add(key, handler);
            }
        }

        protected internal void AddEventHandler<TArgs>(string eventName, object key, Action<TArgs> handler)
        {
            // The typed handler is wrapped in a cast, so an argument of another type throws
            // InvalidCastException when the event is raised.
            AddEventHandler(eventName, key, (args) => { handler((TArgs)args); });
        }

        protected internal object AddEventHandler<TArgs>(string eventName, Action<TArgs> handler)
        {
            // A new Guid key cannot collide, so this overload never throws for duplicates. The key
            // is returned for RemoveEventHandler.
            var key = Guid.NewGuid();
            AddEventHandler(eventName, key, (args) => { handler((TArgs)args); });
            return key;
        }

        protected internal object AddEventHandler(string eventName, Action<object> handler)
        {
            var key = Guid.NewGuid();
            AddEventHandler(eventName, key, handler);
            return key;
        }

        protected internal void RemoveEventHandler(string eventName, object key)
        {
            // A null key is ignored, and removing an unknown event name or key does nothing.
            if (key == null)
            {
                return;
            }

            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry eventHandlerRegistry;
                if (!_eventHandlerRegistries.TryGetValue(eventName, out eventHandlerRegistry))
                {
                    return;
                }

                eventHandlerRegistry.Remove(key);
            }
        }

        /// <summary>
        /// Raises an event under the specified name and the given arguments to be passed in the event.
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="args">The event args.</param>
        protected void RaiseEvent(string eventName, object args)
        {
            // Handlers are copied under the lock and invoked outside it, so a handler may add or
            // remove subscriptions without deadlocking or changing this loop.
            var eventHandlers = GetEventHandlers(eventName);
            foreach (var eventHandler in eventHandlers)
            {
                var currentHandler = eventHandler;
                // An override of InvokeOnDomainThread may run the handler later, on another
                // thread.
                InvokeOnDomainThread(() => currentHandler(args));
            }
        }

        /// <summary>
        /// In domains that have a thread affinity (such as WPF), this method ensures that the specified action is executed in the correct thread.
        /// </summary>
        /// <param name="action">The action to be executed in the domain's correct thread.</param>
        protected virtual void InvokeOnDomainThread(Action action)
        {
            // By default, handlers run synchronously on the raising thread.
            action();
        }

        private class EventHandlerRegistry : Dictionary<object, Action<object>>
        {
        }

        private Action<object>[] GetEventHandlers(string eventName)
        {
            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry eventHandlerRegistry;
                if (!_eventHandlerRegistries.TryGetValue(eventName, out eventHandlerRegistry))
                {
                    // An event name with no subscriptions yields no handlers instead of an error.
                    return new Action<object>[0];
                }

                return eventHandlerRegistry.Values.ToArray();
            }
        }
    }
}
