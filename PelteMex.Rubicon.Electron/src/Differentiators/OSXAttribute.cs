using System;

namespace PelteMex.Rubicon.Differentiators
{
    /// <summary>
    /// Marks a service as available on macOS.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OSXAttribute : Attribute
    {
    }
}
