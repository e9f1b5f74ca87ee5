/*
 * Adapts two plain delegates to ITtsOperationProgressCallback. Either delegate may be null, and
 * then that notification is dropped. ProgressFrequencyRatio is only stored here, for whatever
 * drives the operation to read.
 */
using System;

namespace Briteza.Tts
{
    public class TtsConcreteProgressOperationCallback : ITtsOperationProgressCallback
    {
        private readonly Action<long, long> _onProgressChanged;
        private readonly Action<bool, Exception> _onOperationCompleted;

        public TtsConcreteProgressOperationCallback( float progressFrequencyRatio, Action<long, long> onProgressChanged, Action<bool, Exception> onOperationCompleted )
        {
            ProgressFrequencyRatio = progressFrequencyRatio;
            _onProgressChanged = onProgressChanged;
            _onOperationCompleted = onOperationCompleted;
        }

        public float ProgressFrequencyRatio { get; }

        /// <summary>
        /// Virtual, so a subclass can replace or extend the forwarding. Only the base
        /// implementation reaches the delegates passed to the constructor.
        /// </summary>
        public virtual void OnProgressChanged( long unitsReceived, long totalUnits )
        {
            _onProgressChanged?.Invoke( unitsReceived, totalUnits );
        }

        public virtual void OnOperationCompleted( bool wasCancelled, Exception error )
        {
            _onOperationCompleted?.Invoke( wasCancelled, error );
        }
    }
}
