/*
 * Contract for turning a root project into an ActivityTreeNode tree.
 */
using ProjectSys;

namespace PelteMex.Rubicon.Activities.ActivityBrowser
{
    public interface IActivityTreeNodeBuilder
    {
        ActivityTreeNode BuildTree(MpsRootProject rootProject, bool setupOnly, bool includeThumbnails);
    }
}
