/*
 * Speech events are delivered to the caller on a dedicated worker in the order they were queued. A
 * TaskCompletionSource tracks whether an utterance is in progress. Prepare stores the caller's
 * callback and opens a new pending task. The native callback and the audio streamer queue Start,
 * Word and End ops. Processing End clears the callback and completes the task, which IsIdle
 * checks, HaltAsyncLocked awaits and Dispose blocks on.
 */
using System;
using System.Threading.Tasks;
using static Briteza.Tts.ReadTextEvent;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine
  {
    public partial class NuanceVoice
    {
      private class NuanceCallbackThread : TtsThread<NuanceCallbackThread.Op>
      {
        private readonly object _lock;
        private SpeechCallback _callback;
        private TaskCompletionSource<bool> _finishedTcs;
  
        public NuanceCallbackThread(ITtsThreadFactory threadFactory)
        : base(threadFactory)
        {
          _lock = new object();
          // Starts completed so a new voice reports that it is not speaking.
          _finishedTcs = new TaskCompletionSource<bool>();
          _finishedTcs.SetResult(true);
        }
  
        public bool IsIdle
        {
          get {
            lock (_lock)
            {
              return _finishedTcs.Task.IsCompleted;
            }
          }
        }
  
        public Task IdleTask
        {
          get {
            lock (_lock)
            {
              return _finishedTcs.Task;
            }
          }
        }
  
        public void Prepare(ISpeakable speakable, SpeechDelegate ddelegate, object tag)
        {
          lock (_lock)
          {
            // A new utterance cannot be prepared until the previous one has processed End.
            if (!_finishedTcs.Task.IsCompleted)
            {
              throw new InvalidOperationException("NuanceCallbackThread must be idle to prepare");
            }
        
            _callback = new SpeechCallback(speakable, ddelegate, tag);
            _finishedTcs = new TaskCompletionSource<bool>();
          }
        }
  
        public void SpeechBegan()
        {
          TryOp(Op.Start, null);
        }
  
        public void SpeechEnded()
        {
          TryOp(Op.End, null);
        }
  
        public void WillSpeakWord(int offset, int length)
        {
          TryOp(Op.Word, new Tuple<int, int>(offset, length));
        }

        protected override void PerformOp(Op op, object param)
        {
          ReadTextEvent e = null;
          switch (op)
          {
            case Op.Start:
            {
              e = ReadTextEvent.Start;
              break;
            }
            case Op.End:
            {
              e = ReadTextEvent.End;
              break;
            }
            case Op.Word:
            {
              Tuple<int, int> tuple = (Tuple<int, int>) param;
              e = ReadTextEvent.WordEvent(tuple.Item1, tuple.Item2);
              break;
            }
          }
      
          SpeechCallback callback = null;
          // The callback is read under the lock but invoked outside it. For End, idle is signalled
          // before the End callback runs.
          lock (_lock)
          {
            callback = _callback;
            if (op == Op.End)
            {
              _callback = null;
              _finishedTcs.TrySetResult(true);
            }
          }
      
          callback?.Invoke(e);
        }
  
        protected override void Dispose(bool disposing)
        {
          // Blocks until the current utterance, if any, has processed End.
          IdleTask.Wait();
          base.Dispose(disposing);
        }

        public enum Op
        {
          Start,
          Word,
          End
        }
      }
    }
  }
}
