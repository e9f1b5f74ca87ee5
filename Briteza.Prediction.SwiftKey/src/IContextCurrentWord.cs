namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// The context tokens and the current word made by the <see cref="ITokenizer"/>. Must be disposed to release SDK resources.
    /// </summary>
    public interface IContextCurrentWord : IDisposable
    {
    }
}
