/*
 * Bridges audio recording to the JavaScript host. The constructor takes two host callbacks from
 * the parameter dictionary. Each start or end call runs the matching callback through
 * JsCallbackContext and converts its result to a bool or a byte array. The public synchronous
 * methods block on the task's Result, so the caller waits until the host has answered.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Differentiators;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Interface.Javascript.Tasks;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
  [RendererService("AudioRecordingServiceConfig")]
  [IOCReady]
  public class AudioRecordingService : IAudioRecordingService
  {
    private readonly JsValueConverter _jsValueConverter;
    private readonly Func<object, Task<object>> _startAudioRecording;
    private readonly Func<object, Task<object>> _endAudioRecording;

    public AudioRecordingService(IDictionary<string, object> parameters, JsValueConverter jsValueConverter)
    {
      _jsValueConverter = jsValueConverter;
      // The dictionary indexer fails on a missing key and the cast fails on a value of another
      // delegate type, so a bad configuration stops construction rather than a later call.
      _startAudioRecording = (Func<object, Task<object>>)parameters["StartAudioRecording"];
      _endAudioRecording = (Func<object, Task<object>>)parameters["EndAudioRecording"];
    }

    private Task<bool> StartAudioRecordingAsync()
    {
      // The host callback takes no input, so null is passed as its argument.
      return JsCallbackContext.RunCallback(() => _startAudioRecording(null)).ToTaskOf<bool>();
    }

    public Task<byte[]> EndAudioRecordingAsync()
    {
      return JsCallbackContext.RunCallback(() => _endAudioRecording(null)).ToTaskOf<byte[]>();
    }

    public bool StartAudioRecording()
    {
      // Result blocks the calling thread until the host replies, and a failure in the task
      // surfaces wrapped in an AggregateException.
      return StartAudioRecordingAsync().Result;
    }

    public byte[] EndAudioRecording()
    {
      return EndAudioRecordingAsync().Result;
    }
  }
}
