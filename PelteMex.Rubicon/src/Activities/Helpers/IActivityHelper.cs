/*
 * Contract for reading content type and performance flag from properties, and for hashing files.
 */
using PelteMex.AppManager;
using PelteMex.Core;
using ProjectSys;

namespace PelteMex.Rubicon.Activities.Helpers
{
    public interface IActivityHelper
    {
        InteractionType GetInteractionType(ContentPropertyList properties);
        bool GetIsPerformanceEnabled(ContentPropertyList properties);
        string GetMd5(string filePath);
    }
}
