using System;

namespace PelteMex.Rubicon.Exceptions
{
    /// <summary>
    /// An activity file could not be opened.
    /// </summary>
    public class ActivityOpenException : Exception
    {
        public ActivityOpenException(string message) : base(message)
        {
        }
    }
}
