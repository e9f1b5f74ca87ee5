/*
 * Wraps the ILogger taken from the Splat resolver and appends a newline to every entry. IPC
 * messages are logged as JSON, and errors are logged with the exception's message and stack trace.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Splat;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using System;
using Briredex.Updater.Common.IPC;

namespace Briredex.Updater.HelperCore.Services
{
    public class LoggerService
    {
        private ILogger _logger;

        public LoggerService(IReadonlyDependencyResolver iocContainer)
        {
            _logger = iocContainer.GetService<ILogger>();
        }

        public LoggerService() : this(Locator.Current)
        {
        }

        public void LogIpcMessage(Type type, IMessage message)
        {
            // Newtonsoft.Json serializes the message's public properties into the log line.
            _logger.LogInformation($"Received {type} - {JsonConvert.SerializeObject(message)}\n");
        }

        public void LogInfo(string message)
        {
            _logger.LogInformation($"{message}\n");
        }

        public void LogError(string error, Exception e = null)
        {
            // Without an exception both parts are empty, so LogError("Download failed") writes
            // "Download failed:  - " followed by a newline.
            var message = e == null ? string.Empty : e.Message;
            var stackTrace = e == null ? string.Empty : e.StackTrace;

            _logger.LogError($"{error}: {message} - {stackTrace}\n");
        }
    }
}
