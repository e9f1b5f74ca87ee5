using System;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Adds typed access to the event handlers.
    /// </summary>
    public static class BehaviorEventHandlerExtensions
    {
        /// <summary>
        /// Adds an event handler for the changed events triggered from a <see cref="GazeAwareBehavior"/>.
        /// </summary>
        /// <param name="behavior">The gaze aware behavior.</param>
        /// <param name="key">The key associated with the event handler. If you want to remove the event handler, you need to pass in this key.</param>
        /// <param name="handler">The action to invoke when the event is received.</param>
        public static void AddHasGazeChangedEventHandler(this GazeAwareBehavior behavior, object key, Action<HasGazeChangedEventArgs> handler)
        {
            // The event name must match the one WpfInteractor subscribes with, "HazGazeChanged",
            // spelling included, or handlers will never fire.
            behavior.AddEventHandler("HazGazeChanged", key, handler);
        }

        /// <summary>
        /// Removes an event handler given a key.
        /// </summary>
        /// <param name="behavior">The gaze aware behavior.</param>
        /// <param name="key">The key previously given when adding an event handler.</param>
        public static void RemoveHasGazeChangedEventHandler(this GazeAwareBehavior behavior, object key)
        {
            // The key must be the same object passed when the handler was added.
            behavior.RemoveEventHandler("HazGazeChanged", key);
        }

    }
}
