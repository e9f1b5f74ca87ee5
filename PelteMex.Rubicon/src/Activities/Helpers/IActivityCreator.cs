/*
 * Contract for creating a new activity file and returning its loaded manager.
 */
namespace PelteMex.Rubicon.Activities.Helpers
{
    public interface IActivityCreator
    {
        ActivityManager CreateActivity(CreateActivityInfo activityInfo);
    }
}
