using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// An agent that holds a collection of interactors.
    /// </summary>
    public abstract class InteractorAgent : IInteractorAgent, IDisposable
    {
        /// <summary>
        /// _disposing is set before Dispose(bool) runs, so IsDisposed is true during disposal and a
        /// second Dispose call returns at once.
        /// </summary>
        private volatile bool _disposing;
        private bool _disposed;

        /// <summary>
        /// Tries to get the interactor with the specified Id.
        /// </summary>
        /// <param name="id">The id of the interactor to get.</param>
        /// <param name="interactor">The interactor (out variable).</param>
        /// <returns>True if there is an interactor with the given Id, else false.</returns>
        protected internal abstract bool TryGetInteractor(string id, out IInteractor interactor);

        /// <summary>
        /// Finds all the interactors within the rectangle.
        /// </summary>
        /// <param name="rect">A rectangle being the boundaries.</param>
        /// <param name="cancellationToken">A token to await for the asynchronous operation.</param>
        /// <returns>A <see cref="Task"/> returning all interactors within the given bounds, and if none returns an empty enumerable.</returns>
        public abstract Task<IEnumerable<IInteractor>> FindInteractorsAsync(Rectangle rect, CancellationToken cancellationToken);

        /// <summary>
        /// Whether or not the agent is disposed.
        /// </summary>
        public bool IsDisposed { get { return _disposed || _disposing; } }

        /// <summary>
        /// Handles an incoming event.
        /// </summary>
        /// <param name="interactionEvent">The event to handle.</param>
        protected virtual void HandleEvent(InteractionEvent interactionEvent)
        {
            // Only the part of the event's Id after the first separator is used for the lookup.
            var interactorId = InteractorAgentHelper.GetInteractorIdForEvent(interactionEvent);
            IInteractor interactor;
            // Events for interactors this agent cannot find are dropped silently.
            if (!TryGetInteractor(interactorId, out interactor))
            {
                return;
            }

            interactor.HandleEvent(interactionEvent);
        }

        /// <summary>
        /// Disposes all resources allocated by the interactor agent.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            _disposing = true;
            Dispose(true);
            // The finalizer is suppressed after explicit disposal, so Dispose(false) runs only
            // when Dispose was never called.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all resources allocated by the interactor agent.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Overrides must call this base to mark the agent disposed. disposing is false when
            // called from the finalizer, where other managed objects must not be touched.
            _disposed = true;
        }

        void IInteractorAgent.HandleEvent(InteractionEvent interactionEvent)
        {
            HandleEvent(interactionEvent);
        }

        /// <summary>
        /// Creates an instance of the <see cref="InteractorAgent"/> class.
        /// </summary>
        protected InteractorAgent()
        {
        }

        /// <summary>
        /// Destructor for the interactor agent.
        /// </summary>
        ~InteractorAgent()
        {
            Dispose(false);
        }
    }
}
