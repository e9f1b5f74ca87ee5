using System;

namespace Tobii.InteractionLib
{
    /// <summary>
    /// Exception that is thrown if a function returns a result that is an error.
    /// </summary>
    public class IL_Exception : Exception
    {
        /// <summary>
        /// Holds the non-success code from the native call that triggered this exception.
        /// </summary>
        public Result ResultCode { get; set; }
        public IL_Exception(Result result)
        {
            ResultCode = result;
        }
    }
}
