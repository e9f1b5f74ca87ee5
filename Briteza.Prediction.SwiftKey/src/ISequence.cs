namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A sequence of tokens made by the <see cref="ITokenizer"/>. Must be disposed to release SDK resources.
    /// </summary>
    public interface ISequence : IDisposable
    {
    }
}
