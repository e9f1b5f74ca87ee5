/*
 * An interactor whose behaviors can be added, and removed by behavior type.
 */
using Tobii.InteractionLib.Wpf.Framework;

namespace Tobii.InteractionLib.Wpf
{
    public interface IMutableBehaviorsInteractor : IInteractor
    {
        void AddBehavior(IBehavior behavior);
        void RemoveBehavior(BehaviorType behaviorType);
    }
}
