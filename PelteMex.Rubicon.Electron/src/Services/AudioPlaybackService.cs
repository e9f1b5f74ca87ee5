/*
 * Forwards each audio playback request to a JavaScript handler found under "AudioRequestHandler"
 * in the constructor parameters. The request is converted with ObjectConverter first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron.ExecutionContexts;
using PelteMex.Rubicon.Electron.JsConversion;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.Services
{
    public class AudioPlaybackService : IAudioPlaybackService
    {
        private readonly JsValueConverter _jsValueConverter;
        private readonly Func<dynamic, Task<object>> _audioRequestHandler;

        public AudioPlaybackService(IDictionary<string, object> parameters, JsValueConverter jsValueConverter)
        {
            _jsValueConverter = jsValueConverter;
            _audioRequestHandler = (Func<dynamic, Task<object>>) parameters["AudioRequestHandler"];
        }
    
        public void ProcessAudioPlaybackRequest(IAudioPlaybackRequest request)
        {
            // The task from RunCallback is discarded, so this returns without waiting for the
            // handler to finish, and a failure in the handler is not seen here.
            JsCallbackContext.RunCallback(() => _audioRequestHandler(ObjectConverter.ToJsValue(request)));
        }
    }
}
