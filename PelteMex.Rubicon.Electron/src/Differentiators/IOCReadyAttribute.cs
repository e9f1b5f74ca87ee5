using System;

namespace PelteMex.Rubicon.Differentiators
{
    /// <summary>
    /// Marks a renderer service as ready to be registered in the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IOCReadyAttribute : Attribute
    {
    }
}
