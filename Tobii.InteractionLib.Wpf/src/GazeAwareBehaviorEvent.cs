/*
 * Behavior event that reports whether an interactor currently has gaze focus.
 */
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public class GazeAwareBehaviorEvent : IBehaviorEvent
    {
        public bool HasGaze { get; set; }
        public BehaviorType EventType => BehaviorType.GazeAware;
    }
}
