/*
 * Behavior contracts: each behavior reports its BehaviorType, whether it is enabled and a
 * checksum, and handles events addressed by interactor id; BehaviorType lists GazeAware and
 * Activatable.
 */
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public interface IChecksummable
    {
        int GetChecksum();
    }

    public interface IBehavior : IChecksummable
    {
        BehaviorType BehaviorType { get; }

        void HandleEvent(string interactorId, IBehaviorEvent behaviorEvent);

        bool IsEnabled { get; }
    }

    namespace Framework
    {
        public enum BehaviorType
        {
            GazeAware,
            Activatable,
        }
    }

    public interface IBehaviorEvent
    {
        BehaviorType EventType { get; }
    }
}
