using System;

namespace Tobii.InteractionLib.Wpf
{
    /// <summary>
    /// This class is the base class you should inherit when passing data to your behaviors event.
    /// </summary>
    public class BehaviorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BehaviorEventArgs"/> class.
        /// </summary>
        /// <param name="interactorId">The Id of this instance of the behavior you are firing this from.</param>
        public BehaviorEventArgs(string interactorId)
        {
            // The id given here is exposed unchanged through InteractorId.
            InteractorId = interactorId;
        }
        /// <summary>
        /// Gets the Id of the behavior.
        /// </summary>
        /// <value>The Id of the behavior.</value>
        public string InteractorId { get; private set; }
    }
}
