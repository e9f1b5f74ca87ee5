/*
 * Builds a thread from a token-taking procedure, returning a CancellationTokenSource.
 */
using System;
using System.Threading;

namespace Briteza.Tts
{
    public interface ITtsThreadFactory
    {
        CancellationTokenSource FactoryThread(Action<CancellationToken> threadProc);
    }
}
