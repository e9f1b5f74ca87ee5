namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// Dictates how prediction results are provided. Must be disposed to release SDK resources.
    /// </summary>
    public interface IResultsFilter : IDisposable
    {
    }
}
