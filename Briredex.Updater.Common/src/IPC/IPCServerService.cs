/*
 * Server end of the named-pipe link: it accepts several clients, runs the same handshake with each
 * and routes their messages to IPCMessageHandler. ExecuteAsync keeps a pool of ServerThread tasks;
 * each waits for one client, offers FistBump with a fresh id, accepts the matching
 * FistBumpResponse, records the client in ConnectedClients, replies FistBumpComplete, then listens
 * until the pipe closes. numConnections, the target pool size, rises as connection attempts return
 * and falls as tasks end. Senders copy the client table under its lock before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using Briredex.NodeIpcSharp;
using Briredex.Updater.Common.Exceptions;
using Briredex.Updater.Common.Platform;
using Newtonsoft.Json;
using Briredex.Updater.Common.IPC.UpdaterMessages;

namespace Briredex.Updater.Common.IPC
{
    public class IPCServerService
    {
        private readonly IPCMessageHandler _messageHandler = new IPCMessageHandler();
        /// <summary>
        /// Caps the number of live listener tasks and is also passed to each server stream.
        /// </summary>
        private readonly int _maxConnections = 1;

        protected readonly ILogger _logger;
        /// <summary>
        /// Maps the assigned client id to its connection; adds, removes and snapshots lock on the
        /// dictionary itself.
        /// </summary>
        protected readonly Dictionary<string, AppIpcClientConnection> ConnectedClients = new Dictionary<string, AppIpcClientConnection>();
        /// <summary>
        /// Target count of listener tasks, kept between 1 and _maxConnections by the increment and
        /// decrement helpers.
        /// </summary>
        private int numConnections = 1;
        /// <summary>
        /// This initial value is replaced by the constructor's pipeName argument.
        /// </summary>
        private readonly string _pipeName = "/tmp/BritezaUpdater.Service";

        public IPCServerService(ILogger? logger, string pipeName, int maxConnections = 1)
        {
            _logger = logger;
            _maxConnections = maxConnections;
            _pipeName = pipeName;     
        }
        public async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger?.LogInformation("Worker starting at: {time}", DateTimeOffset.Now);
            List<Task> serverThreads = new List<Task>();

            while (!stoppingToken.IsCancellationRequested)
            {
                // Drops finished, faulted and cancelled tasks so that only live listeners count.
                serverThreads = serverThreads.Where((t) => !t.IsCanceled && !t.IsFaulted && !t.IsCompleted).ToList();
                // Example with max 3: at start numConnections is 1 and no tasks run, so one
                // listener starts; when its client connects numConnections becomes 2, and the next
                // pass, up to a second later, starts a second listener.
                int threadsToCreate = numConnections - serverThreads.Count;
                if (threadsToCreate > 0)
                {
                    for (int i = 0; i < threadsToCreate; i++)
                    {
                        // The live task count never exceeds _maxConnections, whatever
                        // numConnections says.
                        if (serverThreads.Count >= _maxConnections)
                            break;
                        serverThreads.Add(ServerThread(stoppingToken));
                    }
                }

                // The delay takes no token, so a stop is noticed up to a second late; ExecuteAsync
                // then waits for every listener to finish.
                await Task.Delay(1000);
            }
            await Task.WhenAll(serverThreads);
        }

        private async Task ServerThread(CancellationToken cancellationToken)
        {
            var connectedClient = await ConnectToClient(cancellationToken);
            // Raised once the attempt returns, whether or not a client was accepted, and lowered
            // again when this task ends.
            IncrementNumThreads();
            if (connectedClient?.IsOpen == true)
            {
                // Tells the client the handshake is done, which sets its connected flag.
                await connectedClient.SendMessage(new FistBumpComplete(),_logger, cancellationToken);
                // Returns only when the pipe closes, fails or is cancelled; the client is then
                // removed and ClientDisconnected is raised with its id.
                await connectedClient.Listen((message) => HandleMessage(message),_logger, cancellationToken);
                lock (ConnectedClients)
                    ConnectedClients.Remove(connectedClient.ClientId);
                ClientDisconnected?.Invoke(connectedClient.ClientId);
            }
            DecrementNumThreads();
        }

        private void DecrementNumThreads()
        {
            // The floor of 1 keeps one listener wanted even with no clients connected.
            if(numConnections > 1)
                numConnections--;
        }

        private void IncrementNumThreads()
        {
            if(numConnections < _maxConnections)
                numConnections++;
        }

        private async Task<AppIpcClientConnection?> ConnectToClient(CancellationToken cancellationToken)
        {
            // Fresh id for each attempt; the client must echo it back in its FistBumpResponse.
            string assignedClientId = Guid.NewGuid().ToString();

            var messageStream = new NodeIpcPipeServerStream(_pipeName,_maxConnections, _logger);
            try
            {
                messageStream.Open();
                await messageStream.WaitForConnectionAsync(cancellationToken);                
                // Resends FistBump until a reply of type FistBumpResponse carries the same id; any
                // other reply, including null, is discarded and the offer repeated.
                while (!cancellationToken.IsCancellationRequested && messageStream.IsOpen)
                {
                    await messageStream.SendMessageAsync(new FistBump(assignedClientId).IPCMessage);
                    var response = await messageStream.ReadMessageAsync();
                    if (response != null && response.type.Equals(typeof(FistBumpResponse).Name, StringComparison.OrdinalIgnoreCase) && assignedClientId.Equals(response.data.id, StringComparison.OrdinalIgnoreCase))
                    {
                        var fistBump = ClientResponseFactory.FactoryClientResponse(typeof(FistBumpResponse), response) as FistBumpResponse;
                        var connectedClient = new AppIpcClientConnection(assignedClientId, fistBump.UserIdentifier, messageStream);
                        lock (ConnectedClients)
                            ConnectedClients.Add(assignedClientId, connectedClient);
                        return connectedClient;
                    }
                }
                // Reached on cancellation or when the stream closes before a valid reply.
                return null;
            }
            catch (Exception ex)
            {
                _logger?.LogCritical($"Critical Error in IPC Listener\r\n{ex}");
                // Remove does nothing when the id was never added.
                lock (ConnectedClients)
                    ConnectedClients.Remove(assignedClientId);
                messageStream?.Close();
                return null;
            }
        }

        /// <summary>
        /// Copies under the lock so callers can await sends without holding it, and so connects or
        /// disconnects during a broadcast do not break enumeration.
        /// </summary>
        protected List<KeyValuePair<string, AppIpcClientConnection>> SnapshotClients()
        {
            lock (ConnectedClients)
                return ConnectedClients.ToList();
        }

        public async Task BroadcastMessageAsync(IMessage message, CancellationToken cancellationToken = default)
        {
            // Sends to one client at a time; a failed send is logged and closes that client's
            // stream inside SendMessage, so the broadcast goes on.
            foreach (var pipeClient in SnapshotClients())            
                await pipeClient.Value.SendMessage(message, _logger, cancellationToken);            
        }

        public async Task SendMessageToClientAsync(string clientId, IMessage message, CancellationToken cancellationToken = default)
        {
            // Null, empty and unknown ids are ignored without error.
            if (string.IsNullOrEmpty(clientId)) return;

            if (ConnectedClients.TryGetValue(clientId, out var client))
                await client.SendMessage(message,_logger, cancellationToken);        
        }

        public async Task SendMessageToUserClientsAsync(string systemUsername, IMessage message, CancellationToken cancellationToken = default)
        {
            foreach (var clientPipe in SnapshotClients())
            {
                // SystemUsername is the UserIdentifier the client sent in its FistBumpResponse;
                // the match is exact and case-sensitive.
                if (clientPipe.Value.SystemUsername == systemUsername)
                    await clientPipe.Value.SendMessage(message, _logger, cancellationToken);
            }
        }       

        public void RegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            _messageHandler.RegisterIpcMessageHandler(handler);
        }
        public void UnRegisterIpcMessageHandler<T>(IpcMessageCallback<T> handler) where T : IMessage
        {
            _messageHandler.UnRegisterIpcMessageHandler(handler);
        }
        /// <summary>
        /// Handler exceptions are logged and swallowed here; otherwise they would reach Listen's
        /// catch and close that client's stream.
        /// </summary>
        private void HandleMessage(NodeIpcMessage? message)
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

        /// <summary>
        /// Raised from the listener task with the id of the client whose connection ended.
        /// </summary>
        public event AppIpcClientDisconnectedHandler ClientDisconnected;

        /// <summary>
        /// One accepted client: its assigned id, the user identifier it sent, and the server stream
        /// it owns.
        /// </summary>
        protected class AppIpcClientConnection
        {
            public string ClientId { get; private set; }
            public string SystemUsername { get; private set; }
            public bool IsOpen { get => _messageStream?.IsOpen ?? false; }
            private NodeIpcPipeServerStream _messageStream;

            public AppIpcClientConnection(string clientId, string systemUsername, NodeIpcPipeServerStream messageStream)
            {
                this.ClientId = clientId;
                this.SystemUsername = systemUsername;
                _messageStream = messageStream;
            }

            public async Task SendMessage(IMessage message, ILogger? logger = default, CancellationToken cancellationToken = default)
            {
                try
                {
                    // Writes the recipient's id into the message object itself, so one object sent
                    // to several clients, as BroadcastMessageAsync does, ends up with the last
                    // recipient's id.
                    message.ClientId = ClientId;
                    // A message with no user identifier is marked as coming from the service.
                    if (string.IsNullOrWhiteSpace(message.UserIdentifier))
                    {
                        message.UserIdentifier = "ServiceIdentifier";
                    }

                    // Sending on a closed stream is skipped without error.
                    if (_messageStream.IsOpen)
                    {

                        await _messageStream.SendMessageAsync(message.IPCMessage, cancellationToken);
                    }

                }
                catch (Exception ex)
                {
                    logger?.LogError("Ipc Send Message Failed Beacuse Of {Error}", ex.ToString());
                    // Closing after any send failure makes IsOpen false, which ends this client's
                    // Listen loop at its next check and leads to its removal.
                    _messageStream.Close();
                }
            }

            public async Task Listen(Action<NodeIpcMessage?> handleMessage, ILogger? logger = default, CancellationToken cancellationToken = default)
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested && _messageStream.IsOpen)
                    {
                        var message = await _messageStream.ReadMessageAsync(cancellationToken);

                        // Null reads are skipped, not taken as end of stream; the loop ends only
                        // on cancellation, a closed stream or an exception.
                        if (message != null)
                            handleMessage.Invoke(message);
                    }
                }
                catch (Exception ex)
                {
                    logger?.LogError("Ipc Listener Closed because of {Error}", ex.ToString());
                }
                finally
                {
                    // Closed however the loop ends, so IsOpen is false afterwards.
                    _messageStream.Close();
                }
            }
        }
    }

    /// <summary>
    /// Request and reply pair; IPCMessageHandler matches messages to classes by simple name, so
    /// these class names identify them on the pipe.
    /// </summary>
    public class RequestSystemProxy : IMessage
    {
        public string Uri;
    }

    public class SystemProxyResponse : IMessage
    {
        public string ProxyUri;
    }
}
