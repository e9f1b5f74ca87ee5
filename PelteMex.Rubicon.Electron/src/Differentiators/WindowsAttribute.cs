using System;

namespace PelteMex.Rubicon.Differentiators
{
    /// <summary>
    /// Marks a service as available on Windows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class WindowsAttribute : Attribute
    {
    }
}
