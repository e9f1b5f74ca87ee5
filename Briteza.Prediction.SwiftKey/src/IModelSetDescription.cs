namespace Briteza.Prediction.SwiftKey
{
    using System;

    /// <summary>
    /// A description of a model set for <see cref="ISession.Load"/>. Must be disposed to release SDK resources.
    /// </summary>
    public interface IModelSetDescription : IDisposable
    {
    }
}
