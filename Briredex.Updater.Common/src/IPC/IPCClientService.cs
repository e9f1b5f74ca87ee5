/*
 * Client end of the named-pipe link to the updater service. ExecuteAsync runs a background loop
 * that opens the pipe, reads each message into IPCMessageHandler, and reopens a second after the
 * pipe closes. A link is only usable after a handshake: the server's FistBump supplies the client
 * id, this side answers with FistBumpResponse, and the server's FistBumpComplete sets _connected.
 * SendMessageAsync waits for that flag, and each outgoing message is stamped with the client id
 * and current user directory.
 */
using System;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Threading;
using Briredex.NodeIpcSharp;
using Briredex.Updater.Common.Exceptions;
using Briredex.Updater.Common.Platform;
using Newtonsoft.Json;
using Briredex.Updater.Common.IPC.UpdaterMessages;

namespace Briredex.Updater.Common.IPC
{
    public class IPCClientService
    {
        private readonly string _pipeName;
        private readonly IPCMessageHandler _messageHandler = new IPCMessageHandler();
        /// <summary>
        /// Stays empty until a FistBump arrives, so anything sent before that carries an empty id.
        /// </summary>
        private string _clientId = string.Empty;
        /// <summary>
        /// Set on the reader thread by FistbumpCompleteHandler and cleared when the pipe closes or
        /// a send times out.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Non-null while the ExecuteAsync loop runs; it is also the guard against starting that
        /// loop twice.
        /// </summary>
        private CancellationTokenSource _disconnectToken;

        private readonly NodeIpcPipeClientStream _messageStream;
        private readonly ILogger _logger;

        public IPCClientService(IConfiguration configuration, ILogger? logger = null)
        {
            _logger = logger;
            // The stream is built once from this configuration key and reopened on each pass of
            // the ExecuteAsync loop.
            _pipeName = configuration["NamedPipeConfig:UpdateHelperPipe"];
            _messageStream = new NodeIpcPipeClientStream(_pipeName, logger);
            // The handshake handlers are registered before ExecuteAsync can start reading, so the
            // first FistBump is never missed.
            _messageHandler.RegisterIpcMessageHandler<FistBump>(FistbumpHandler);
            _messageHandler.RegisterIpcMessageHandler<FistBumpComplete>(FistbumpCompleteHandler);
        }

        public bool WaitForConnection(int timeout, CancellationToken token = default)
        {
            if (_connected)
                return _connected;

            // Polls the flag rather than waiting on a signal; timeout counts passes of a 1 ms
            // sleep, so 1000 means about a second or longer, and cancellation ends the wait early
            // with the current flag.
            int threadWaited = 0;
            while (!_connected && !token.IsCancellationRequested)
            {
                if (threadWaited >= timeout)
                {
                    return _connected;
                }

                Thread.Sleep(1);
                threadWaited++;
            }

            return _connected;
        }

        public Task ExecuteAsync()
        {
            // A second call while the loop runs throws; the field is reset to null when the loop
            // ends, which allows a restart.
            if (_disconnectToken != null)
                throw new Exception("Service is Already Running");
            _disconnectToken = new CancellationTokenSource();

            return Task.Run(() =>
            {
                while (!_disconnectToken.IsCancellationRequested)
                {
                    _messageStream.Open();

                    while (_messageStream.IsOpen)
                    {
                        // .Result blocks this pool thread until the next message arrives.
                        var message = _messageStream.ReadMessageAsync().Result;                          
                        this.HandleMessage(message);
                        Console.WriteLine($"{message}");
                    }

                    // The pipe has closed, so the handshake must run again before sends succeed;
                    // the one-second sleep paces reconnect attempts.
                    _connected = false;
                    ClientDisconnected?.Invoke();
                    Thread.Sleep(1000);
                }

                _disconnectToken = null;
            });
        }

        public async Task SendMessageAsync(IMessage message,CancellationToken cancellationToken = default)
        {
            // Waits about a second for the handshake, then gives up with
            // ClientNotConnectedException.
            if (WaitForConnection(1000,cancellationToken))
            {
                await PrivateSendMessageAsync(message,cancellationToken);
            }
            else
            {
                _connected = false;
                throw new ClientNotConnectedException();
            }
        }

        private async Task PrivateSendMessageAsync(IMessage message, CancellationToken cancellationToken = default)
        {
            message.ClientId = _clientId;
            message.UserIdentifier = PlatformUtilities.GetCurrentUserDirectory();
            // Linking to the disconnect token makes Disconnect cancel a send that is still
            // pending, as well as the caller's token.
            await _messageStream.SendMessageAsync(message.IPCMessage,CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectToken.Token).Token);
        }
        public void RegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            _messageHandler.RegisterIpcMessageHandler(handler);
        }
        public void UnRegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            _messageHandler.UnRegisterIpcMessageHandler(handler);
        }
        private void HandleMessage(NodeIpcMessage message)
        {
            try
            {
                _messageHandler.HandleMessage(message);
            }
            catch (Exception ex)
            {
                _logger?.LogCritical($"Critical Error in IPC Message Handler\r\n{ex}");
            }
        }

        private void FistbumpHandler(FistBump messageData)
        {
            _clientId = messageData.ClientId;
            // Uses the private send because SendMessageAsync would wait for _connected, which only
            // the FistBumpComplete that follows this reply can set.
            PrivateSendMessageAsync(new FistBumpResponse());
        }
        private void FistbumpCompleteHandler(FistBumpComplete messageData)
        {
            _connected = true;
        }
        public void Disconnect()
        {
            // Closing the stream ends the inner read loop, and the cancelled token stops the outer
            // loop after its pause, so the ExecuteAsync task completes.
            _messageStream.Close();
            _disconnectToken.Cancel();
        }
        /// <summary>
        /// Raised on the reader thread each time the pipe closes, before the reconnect pause.
        /// </summary>
        public event ClientDisconnectedHandler ClientDisconnected;


        public delegate void IpcDisconnectedHandler();
    }
}
