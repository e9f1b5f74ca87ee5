/*
 * Buffers PCM chunks between the native output callback, which adds them, and the audio streamer,
 * which takes them. Every member except Dispose works under one lock. Finish(true) closes the
 * buffer but lets the consumer drain it. Finish(false) also sets a flag that makes TryTake report
 * Cancel at once. Clear swaps in a new collection, because a BlockingCollection cannot be reopened
 * after CompleteAdding.
 */
using System;
using System.Collections.Concurrent;
using Briteza.Tts;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine
  {
    public partial class NuanceVoice
    {
      private class NuanceSampleData : IDisposable
      {
        private readonly object _lock;
  
        private BlockingCollection<byte[]> _samples;
        private volatile bool _forceComplete;
    
        public NuanceSampleData()
        {
          _lock = new object();
          Clear();
        }

        public void Clear()
        {
          lock (_lock)
          {
            _samples = new BlockingCollection<byte[]>();
            _forceComplete = false;
          }
        }

        /// <summary>
        /// Runs without the lock; afterwards IsAddingComplete is true, TryTake reports Done, and
        /// adds and Finish do nothing.
        /// </summary>
        public void Dispose()
        {
          _samples?.Dispose();
          _samples = null;
        }

        public bool IsAddingComplete
        {
          get
          {
            lock (_lock)
            {
              if (_samples == null)
              {
                return true;
              }
              return _samples.IsAddingCompleted;
            }
          }
        }

        /// <summary>
        /// Chunks arriving after completion are dropped silently.
        /// </summary>
        public void TryAdd(byte[] data)
        {
          lock (_lock)
          {
            if (_samples == null)
            {
              return;
            }
        
            if (_samples.IsAddingCompleted)
            {
              return;
            }
        
            try
            {
              _samples.Add(data);
            }
            catch (InvalidOperationException)
            {
              // invalid because IsAddingComplete, eat exception
            }
          }
        }

        /// <summary>
        /// Never blocks; while the buffer is open but empty it returns OK with null data.
        /// </summary>
        public TtsAudioStreamStatus TryTake(out byte[] data, out bool lastFrame)
        {
          lock (_lock)
          {
            data = null;
            lastFrame = false;
        
            if (_samples == null)
            {
              return TtsAudioStreamStatus.Done;
            }
        
            // Checked before IsCompleted, so a forced finish wins even when samples remain.
            if (_forceComplete)
            {
              return TtsAudioStreamStatus.Cancel;
            }
        
            if (_samples.IsCompleted)
            {
              return TtsAudioStreamStatus.Done;
            }
        
            _samples.TryTake(out data);
        
            // True when this take emptied a buffer already closed for adding, which marks the
            // final frame.
            if (_samples.IsCompleted)
            {
              lastFrame = true;
            }
        
            return TtsAudioStreamStatus.OK;
          }
        }

        public void Finish(bool processAllSamples)
        {
          lock (_lock)
          {
            if (_samples == null)
            {
              return;
            }
        
            if (!processAllSamples)
            {
              _forceComplete = true;
            }
        
            _samples.CompleteAdding();
          }
        }
      }
    }
  }
}
