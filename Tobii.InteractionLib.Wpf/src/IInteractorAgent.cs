using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public interface IInteractorAgent : IDisposable
    {
        /// <summary>
        /// Asynchronous and cancellable; returns the interactors found within rect.
        /// </summary>
        Task<IEnumerable<IInteractor>> FindInteractorsAsync(Rectangle rect, CancellationToken cancellationToken);
        void HandleEvent(InteractionEvent interactionEvent);
    }

    // API used by interactors bound to WPF FrameworkElements.
    public interface IWpfInteractorAgent 
    {
        // Interactor lifecycle stuff. Used by Interactors to let us know that they are alive.
        void NotifyInteractorBound(WpfInteractor wpfInteractor);
        void NotifyInteractorUnbound(WpfInteractor wpfInteractor);

        /// <summary>
        /// Chooses a bounds provider from the element's runtime type.
        /// </summary>
        IElementBoundsProvider FindElementBoundsProvider(Type getType);

        /// <summary>
        /// Keyed by effect name, with true meaning the effect is enabled.
        /// </summary>
        Dictionary<string, bool> GetEnabledEventEffects();

        /// <summary>
        /// Returns the effects registered for an event name.
        /// </summary>
        IEnumerable<IElementEventEffect> GetElementEventEffectsForEvent(string eventName);
    }
}
