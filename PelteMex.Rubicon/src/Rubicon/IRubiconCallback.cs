using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// A callback handed to the front end; the host calls it with one argument and awaits its answer.
    /// </summary>
    public interface IRubiconCallback
    {
        Func<object, Task<object>> Callback { get; }
    }
}
