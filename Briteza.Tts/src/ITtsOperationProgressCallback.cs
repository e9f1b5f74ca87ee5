/*
 * Reports progress counts and completion for long-running operations, including cancellation or an
 * error. The generic form also passes the result, and its contravariant T lets a callback for a
 * base type serve where a derived result type is expected.
 */
using System;

namespace Briteza.Tts
{
    public interface ITtsOperationProgressCallback
    {
        float ProgressFrequencyRatio { get; }
        void OnProgressChanged(long unitsReceived, long totalUnits);
        void OnOperationCompleted(bool wasCancelled, Exception error);
    }

    public interface ITtsOperationProgressCallback<in T>
    {
        float ProgressFrequencyRatio { get; }
        void OnProgressChanged(long unitsReceived, long totalUnits);
        void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject);
    }
}
