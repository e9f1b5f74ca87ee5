using System;

namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// A speech engine over the native engine, released through Dispose.
    /// </summary>
    public interface INuanceEngine : ITtsEngine, IDisposable
    {
    }
}
