/*
 * A voice owns its own native engine instance and voice handle, opened over the engine's read-only
 * paths plus the directories of the voice's own files, with markers turned on and output routed to
 * a managed callback. Speak and Halt queue work behind a single-slot semaphore and return without
 * awaiting it. NuanceSynthesisThread feeds text to the native engine. OnNuanceOutNotify hands the
 * engine preallocated PCM and marker buffers, copies filled audio into NuanceSampleData and
 * schedules word markers on the audio streamer. The streamer pulls audio through TryGetData, and
 * its markers and completion drive NuanceCallbackThread, which reports start, word and end events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts.Nuance.Interop;
using static Briteza.Tts.Nuance.Interop.VE_MSG;

namespace Briteza.Tts.Nuance
{
  public abstract partial class NuanceEngine
  {
    public partial class NuanceVoice : ITtsVoice, ITtsAudioStreamDelegate
    {
      /// <summary>
      /// Native speech-rate range 50 to 400 with 100 as normal; LowRangeRate is 50 and
      /// HighRangeRate is 300.
      /// </summary>
      private static readonly int MinRate = 50;
      private static readonly int MaxRate = 400;
      private static readonly int DefaultRate = 100;

      private static readonly int LowRangeRate = DefaultRate - MinRate;
      private static readonly int HighRangeRate = MaxRate - DefaultRate;

      private static readonly int NumChannels = VE_VOICE_AUDIO.VE_VOICE_AUDIO_NUM_CHANNELS;
      private static readonly int SampleRate = VE_VOICE_AUDIO.VE_VOICE_AUDIO_SAMPLE_RATE;
      private static readonly int BitsPerSample = VE_VOICE_AUDIO.VE_VOICE_AUDIO_BITS_PER_SAMPLE;
      
      /// <summary>
      /// Bytes of PCM offered to the engine per output request; one buffer is reused for every
      /// request.
      /// </summary>
      private static readonly int PcmDataSize = 4 * 1024;
      /// <summary>
      /// Marker buffer room, counted in VE_MARKINFO records.
      /// </summary>
      private static readonly int MrkBlockSize = 100;
      private static readonly int MrkDataSize = MrkBlockSize * Marshal.SizeOf(typeof(VE_MARKINFO));
      
      private readonly NuanceEngine _owner;
      private readonly INativeMethods _nativeMethods;
      private readonly ITtsAudioOutputDeviceCollection _audioDevices;
      private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
      private readonly ITtsThreadFactory _threadFactory;

      /// <summary>
      /// Kept in a field so the delegate given to native code stays referenced for the voice's
      /// lifetime.
      /// </summary>
      private readonly fnOutNotify _fnOutNotify;
      private readonly SemaphoreSlim _asyncLock;
      private readonly CancellationTokenSource _asyncLockCts;
      
      /// <summary>
      /// Engine instance and voice handle; Dispose closes the voice before uninitializing the
      /// engine.
      /// </summary>
      private IntPtr _eimpl;
      private IntPtr _vimpl;
      
      private float _externalRate;
      
      private string _playbackDeviceId;
      private ITtsAudioStreamer _audioStreamer;
      private NuanceSampleData _audioSamples;
      private IntPtr _nuancePcmData;
      private IntPtr _nuanceMrkData;
      private NuanceSynthesisThread _synthesisThread;
      private NuanceCallbackThread _callbackThread;
              
      public static NuanceVoice Factory(
        NuanceEngine owner,
        TtsVoiceInfo info,
        ITtsAudioOutputDeviceCollection audioDeviceCollection,
        ITtsAudioStreamerFactory audioStreamerFactory,
        ITtsThreadFactory threadFactory)
      {
        // Voices from another engine yield null rather than an exception.
        if (!info.EngineUid.Equals(NuanceEngine.NuanceUid, StringComparison.Ordinal))
        {
          return null;
        }
        
        if (owner == null)
        {
          throw new ArgumentNullException(nameof(owner));
        }
        
        return new NuanceVoice(owner, info, audioDeviceCollection, audioStreamerFactory, threadFactory);
      }
    
      public TtsVoiceInfo Info { get; }
      
      public float Rate
      {
        get { return _externalRate; }
        // Changes of 0.05 or less are ignored. Negative values scale toward 50 and positive values
        // toward 400: -0.5 gives 100 - 25 = 75, 0.5 gives 100 + 150 = 250, and 1 gives 400. Values
        // beyond ±1 are not clamped. The SetParam status is not checked.
        set
        {
          if (Math.Abs(_externalRate - value) > 0.05f)
          {
            _externalRate = value;
            
            int runtimeRate = DefaultRate;
            if (_externalRate < 0)
            {
              runtimeRate = DefaultRate - (int) Math.Round(LowRangeRate * Math.Abs(_externalRate));
            }
            else if (_externalRate > 0)
            {
              runtimeRate = DefaultRate + (int) Math.Round(HighRangeRate * _externalRate);
            }
            
            VE_PARAM_SHORT speechrate = default(VE_PARAM_SHORT);
            speechrate.eID = VE_PARAMID.VE_PARAM_SPEECHRATE;
            speechrate.uValue.usValue = (ushort) runtimeRate;
            
            _nativeMethods.SetParam(_vimpl, speechrate);
          }
        }
      }
      
      public float Volume { get; set; }
      
      public bool CanBoost => true;
      public bool Boost { get; set; }
      
      /// <summary>
      /// True from Prepare until the End event has been processed on the callback thread.
      /// </summary>
      public bool IsSpeaking => !_callbackThread.IsIdle;
      
      private NuanceVoice(
        NuanceEngine owner,
        TtsVoiceInfo info,
        ITtsAudioOutputDeviceCollection audioDeviceCollection,
        ITtsAudioStreamerFactory audioStreamerFactory,
        ITtsThreadFactory threadFactory)
      {
        _owner = owner;
        _audioDevices = audioDeviceCollection ?? throw new ArgumentNullException(nameof(audioDeviceCollection));
        _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
        _threadFactory = threadFactory ?? throw new ArgumentNullException(nameof(threadFactory));
        
        _nativeMethods = _owner._nativeMethods;
        _asyncLock = new SemaphoreSlim(1, 1);
        _asyncLockCts = new CancellationTokenSource();
        
        Info = info;

        _fnOutNotify = OnNuanceOutNotify;

        // Engine read-only paths, then the directory of each file in Tag; the install path is used
        // only when Tag has no paths.
        IEnumerable<string> Paths()
        {
          foreach (var readonlyDataPath in _owner._readonlyDataPaths)
          {
            yield return readonlyDataPath;
          }
          
          var paths = (Info.Tag as string[]);
          if (paths != null && paths.Length > 0)
          {
            foreach (var path in paths)
            {
              yield return Path.GetDirectoryName(path);
            }
          }
          else
          {
            yield return _owner._installDataPath;
          }
        }
        
        // No native log callback is supplied.
        Func<fnLog> log = () => null;
        
        var status = NUAN_ERROR.NUAN_OK;
        var dataPaths = Paths().Where(p => p != null).Distinct().ToArray();
        // Failing to initialize, open or select the voice throws NuanceTtsException, while
        // marker-mode and output-device failures are only logged.
        _eimpl = _nativeMethods.Initialize(dataPaths, dataPaths.Length, log(), ref status);
        if (status != NUAN_ERROR.NUAN_OK)
        {
          throw new NuanceTtsException("nuance_Initialize failed", $"{status}", (uint) status);
        }
        
        _vimpl = owner._nativeMethods.Open(_eimpl, ref status);
        if (status != NUAN_ERROR.NUAN_OK)
        {
          throw new NuanceTtsException("nuance_Open failed", $"{status}", (uint) status);
        }
        
        VE_PARAM_STRING voice = default(VE_PARAM_STRING);
        voice.eID = VE_PARAMID.VE_PARAM_VOICE;
        voice.uValue.szStringValue = Info.DisplayName;
        status = _nativeMethods.SetParam(_vimpl, voice);
        if (status != NUAN_ERROR.NUAN_OK)
        {
          throw new NuanceTtsException($"nuance_SetParam(VE_PARAM_VOICE, {Info.DisplayName}) failed", $"{status}", (uint) status);
        }
        
        VE_PARAM_SHORT markermode = default(VE_PARAM_SHORT);
        markermode.eID = VE_PARAMID.VE_PARAM_MARKER_MODE;
        markermode.uValue.usValue = VE_MARKERMODE.VE_MRK_ON;
        status = _nativeMethods.SetParam(_vimpl, markermode);
        if (status != NUAN_ERROR.NUAN_OK)
        {
          Log($"nuance_SetParam(VE_PARAM_MARKER_MODE, VE_MRK_ON) failed -- {status}({(uint) status})");
        }
        
        // Output goes through _fnOutNotify instead of a device, with no user data.
        status = _nativeMethods.SetOutDevice(_vimpl, IntPtr.Zero, _fnOutNotify);
        if (status != NUAN_ERROR.NUAN_OK)
        {
          Log($"nuance_SetOutDevice failed -- {status}({(uint) status})");
        }

        // Allocated once per voice and freed in Dispose; OnNuanceOutNotify hands these same
        // buffers out on every request.
        _nuancePcmData = Marshal.AllocHGlobal(PcmDataSize);
        _nuanceMrkData = Marshal.AllocHGlobal(MrkDataSize);
        
        _synthesisThread = new NuanceSynthesisThread(_vimpl, _nativeMethods, _threadFactory);
        _callbackThread = new NuanceCallbackThread(_threadFactory);
        
        _audioSamples = new NuanceSampleData();
      }
      
      ~NuanceVoice()
      {
        Dispose(false);
      }
      
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
      
      public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
      {
        // Returns at once; the locked operation runs later and its outcome goes to FireAndForget.
        _asyncLock.DoLockedOperation(ct => SpeakAsyncLocked(speakable, playbackDeviceId, speechDelegate, tag), _asyncLockCts.Token).FireAndForget(null);
      }
      
      public bool Halt()
      {
        // Always returns true, before the stop has actually happened.
        _asyncLock.DoLockedOperation(ct => HaltAsyncLocked(), _asyncLockCts.Token).FireAndForget(null);
        return true;
      }
      
      /// <summary>
      /// Pending locked operations are cancelled first. The threads stop next, and the callback
      /// thread waits until idle. Buffers, streamer and samples are released, and the voice handle
      /// is closed before the engine is uninitialized. The finalizer runs the same steps.
      /// </summary>
      private void Dispose(bool disposing)
      {
        _asyncLockCts.Cancel();

        _synthesisThread?.Dispose();
        _synthesisThread = null;
        
        _callbackThread?.Dispose();
        _callbackThread = null;
        
        if (_nuancePcmData != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(_nuancePcmData);
        }
        _nuancePcmData = IntPtr.Zero;

        if (_nuanceMrkData != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(_nuanceMrkData);
        }
        _nuanceMrkData = IntPtr.Zero;
        
        _audioStreamer?.Dispose();
        _audioStreamer = null;
        
        _audioSamples?.Dispose();
        _audioSamples = null;
        
        if (_vimpl != IntPtr.Zero)
        {
          _nativeMethods.Close(_vimpl);
          _vimpl = IntPtr.Zero;
        }
        
        if (_eimpl != IntPtr.Zero)
        {
          _nativeMethods.Uninitialize(_eimpl);
          _eimpl = IntPtr.Zero;
        }
      }
      
      private void Log(string message)
      {
        _owner._logger?.Log(message);
      }
      
      private NUAN_ERROR OnNuanceOutNotify(IntPtr userData, ref VE_CALLBACKMSG message)
      {
        NUAN_ERROR error = NUAN_ERROR.NUAN_OK;
        
        VE_MSG msg = message.eMessage;
        // The streamer starts pulling from this voice's TryGetData, and a Start event is queued.
        if (msg == VE_MSG_BEGINPROCESS) {
          _audioStreamer.Stream(this);
          _callbackThread.SpeechBegan();
        }
        else if (msg == VE_MSG_ENDPROCESS) {
          // Completes adding but keeps queued samples, so playback drains to the end.
          _audioSamples?.Finish(true);
        }
        else if (msg == VE_MSG_STOP) {
          // Discards queued audio so TryTake reports Cancel.
          error = NUAN_ERROR.NUAN_E_TTS_USERSTOP;
          _audioSamples?.Finish(false);
        }
        else if (msg == VE_MSG_OUTBUFREQ) {
          // Returning user-stop once samples are gone or closed, for example after Halt, tells the
          // engine to end synthesis.
          if (_audioSamples == null) {
            return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
          }
          
          if (_audioSamples.IsAddingComplete) {
            return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
          }
          
          // Read-modify-write of the engine's VE_OUTDATA, pointing it at the preallocated buffers
          // and their byte sizes.
          VE_OUTDATA outData = MarshalHelper.PtrToStructure<VE_OUTDATA>(message.pParam);
          outData.cntPcmBufLen = (UIntPtr) PcmDataSize;
          outData.pOutPcmBuf = _nuancePcmData;
          outData.cntMrkListLen = (UIntPtr) MrkDataSize;
          outData.pMrkList = _nuanceMrkData;
          Marshal.StructureToPtr(outData, message.pParam, true);
        }
        else if (msg == VE_MSG_OUTBUFDONE) {
          if (_audioSamples == null) {
            return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
          }
          
          if (_audioSamples.IsAddingComplete) {
            return NUAN_ERROR.NUAN_E_TTS_USERSTOP;
          }
          
          VE_OUTDATA outData = MarshalHelper.PtrToStructure<VE_OUTDATA>(message.pParam);
          // The filled bytes are copied out because the same unmanaged buffer is handed out again
          // on the next request.
          if ((uint) outData.cntPcmBufLen != 0) {
            byte[] pcmData = new byte[(uint) outData.cntPcmBufLen];
            Marshal.Copy(outData.pOutPcmBuf, pcmData, 0, (int) (uint) outData.cntPcmBufLen);
            _audioSamples.TryAdd(pcmData);
          }
          
          if ((uint) outData.cntMrkListLen != 0) {
            // The record count is the byte length divided by the struct size; for example 3
            // records fill three struct sizes of bytes.
            foreach (VE_MARKINFO markinfo in MarshalHelper.PtrToStructures<VE_MARKINFO>(outData.pMrkList, (int) ((uint) outData.cntMrkListLen / Marshal.SizeOf(typeof(VE_MARKINFO))))) {
              if (markinfo.eMrkType == VE_MARKTYPE.VE_MRK_WORD) {
                NuanceMarkData markData = new NuanceMarkData
                {
                  TextOffset = ((int) (uint) markinfo.cntSrcPos) / 2,
                  TextLength = ((int) (uint) markinfo.cntSrcTextLen) / 2,
                };
                
                // Destination position is a sample index turned into milliseconds; at a rate of
                // 16000 Hz, sample 8000 gives 500 ms.
                var msec = ((ulong) markinfo.cntDestPos / (float) SampleRate) * 1000;
                _audioStreamer.AddTimelineMarker(TimeSpan.FromMilliseconds(msec), OnStreamerTimelineNotify, markData);
              }
            }
          }
        }
        return error;
      }
      
      private Task<ITtsAudioStreamer> CreateStreamerAsync(string playbackDeviceId)
      {
        return _audioStreamerFactory.FactoryStreamer(_audioDevices, playbackDeviceId, NumChannels, SampleRate, BitsPerSample);
      }
      
      private async Task SpeakAsyncLocked(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
      {
        var text = speakable.Text;
        // Blank text is not synthesized; Start and End are reported at once.
        if (string.IsNullOrWhiteSpace(text))
        {
          speechDelegate?.Invoke(text, ReadTextEvent.Start, tag);
          speechDelegate?.Invoke(text, ReadTextEvent.End, tag);
          return;
        }
        
        try
        {
          // The current utterance must end before Prepare, which throws unless the callback thread
          // is idle.
          if (IsSpeaking)
          {
            await HaltAsyncLocked();
          }
          
          await SetAudioPlaybackDevice(playbackDeviceId);
          
          _callbackThread.Prepare(speakable, speechDelegate, tag);
          // Clear installs a fresh collection, since the previous one was closed by Finish.
          _audioSamples.Clear();
          _synthesisThread.Synthesize(text);
        }
        catch (Exception)
        {
          speechDelegate?.Invoke(text, ReadTextEvent.Start, tag);
          speechDelegate?.Invoke(text, ReadTextEvent.End, tag);
        }
      }
      
      private async Task HaltAsyncLocked()
      {
        if (IsSpeaking)
        {
          // Stops the engine and discards samples. The streamer then sees Cancel, calls
          // StreamComplete, and that queues the End event whose processing completes IdleTask.
          _nativeMethods.Stop(_vimpl);
          _audioSamples.Finish(false);
          await _callbackThread.IdleTask;
        }
      }
      
      private async Task SetAudioPlaybackDevice(string playbackDeviceId)
      {
        // Null and empty ids count as the same device, so the existing streamer is reused.
        var currentId = _playbackDeviceId ?? "";
        var requestedId = playbackDeviceId ?? "";
        if (_audioStreamer != null && currentId.Equals(requestedId, StringComparison.Ordinal))
        {
          return;
        }
        
        _playbackDeviceId = playbackDeviceId;
        _audioStreamer?.Dispose();
        _audioStreamer = null;
        
        _audioStreamer = await CreateStreamerAsync(_playbackDeviceId);
      }
      
      private void OnStreamerTimelineNotify(object tag)
      {
        // Tag is the NuanceMarkData given to AddTimelineMarker in OnNuanceOutNotify.
        NuanceMarkData markData = (NuanceMarkData) tag;
        _callbackThread.WillSpeakWord(markData.TextOffset, markData.TextLength);
      }
      
      private class NuanceMarkData
      {
        public int TextOffset { get; set; }
        public int TextLength { get; set; }
      }
      
      #region ITtsAudioStreamDelegate implementation
      
      /// <summary>
      /// Returns Done once samples are disposed and passes Cancel and Done through. OK can come
      /// with null data when nothing is queued yet.
      /// </summary>
      TtsAudioStreamStatus ITtsAudioStreamDelegate.TryGetData(out byte[] data)
      {
        data = null;
        if (_audioSamples == null)
        {
          return TtsAudioStreamStatus.Done;
        }
        
        TtsAudioStreamStatus status = _audioSamples.TryTake(out data, out bool lastFrame);
        if (status != TtsAudioStreamStatus.OK)
        {
          return status;
        }
        
        if (lastFrame && data != null && data.Length > 1)
        {
          // Trailing zero bytes are trimmed from the last frame only; for example [5,7,0,0]
          // becomes [5,7], and an all-zero frame is left unchanged.
          int index = Array.FindLastIndex(data, b => b != 0);
          if (index != -1)
          {
            Array.Resize(ref data, index + 1);
          }
        }
        
        return TtsAudioStreamStatus.OK;
      }
      
      void ITtsAudioStreamDelegate.StreamComplete()
      {
        // Queues the End event, which clears the callback and marks the voice idle.
        _callbackThread.SpeechEnded();
      }
      
      #endregion
    }
  }
}
