using System.Collections.Generic;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// Holds a collection of behaviors events with the interactor target Id.
    /// </summary>
    public class InteractionEvent
    {
        /// <summary>
        /// Gets or sets the Interactor Id.
        /// </summary>
        public string InteractorId { get; set; }

        /// <summary>
        /// Gets or sets timestamp.
        /// </summary>
        public long Timestamp { get; set; }
        
        /// <summary>
        /// Gets or sets a collection of the behavior events, holding the event data.
        /// </summary>
        public List<IBehaviorEvent> BehaviorEvents { get; set; }
    }
}
