namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// Selects the models that a trained sequence goes into. Must be disposed to release SDK resources.
    /// </summary>
    public interface ITagSelector : IDisposable
    {
    }
}
