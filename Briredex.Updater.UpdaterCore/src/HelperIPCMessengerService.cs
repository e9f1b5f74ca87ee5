/*
 * Asks connected helper clients in the user's context for a system proxy, one client at a time,
 * and returns the first proxy that the caller's check accepts. SendSystemProxyRequests sets up a
 * per-request completion source, sends RequestSystemProxy and waits, and ProxyRequestHandler
 * completes that source when a SystemProxyResponse arrives. A second, shared completion source
 * lets callers that arrive during a running lookup await its result instead of starting their own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;

namespace Briredex.Updater.UpdaterCore
{
    /// <summary>
    /// Helper server handles communication with user's context.
    /// </summary>
    public class HelperIPCMessengerService : IPCServerService
    {
        private TaskCompletionSource<string> _resolveSystemProxyCompletion;
        private TaskCompletionSource<string> _systemProxyResponseCompletion;
        /// <summary>
        /// Held for the whole lookup and released on both the success path and the fall-through
        /// path.
        /// </summary>
        private SemaphoreSlim _lockingSemaphore = new SemaphoreSlim(1,1);

        public HelperIPCMessengerService(ILogger logger, IConfiguration configuration) : 
            base(logger,configuration["NamedPipeConfig:UpdateHelperPipe"],
                int.Parse(configuration["NamedPipeConfig:HelperServiceThreads"]))
        {
            RegisterIpcMessageHandler<Ping>(PingMessageHandler);
            RegisterIpcMessageHandler<SystemProxyResponse>(ProxyRequestHandler);
        }

        public async Task<string> SendSystemProxyRequests(string uri, Func<string, Task<bool>> validateProxySettings, CancellationToken cancellationToken = default)
        {

            if (_resolveSystemProxyCompletion != null)
            {
                // Only allow a single instance of this at a time and return the same result
                return await _resolveSystemProxyCompletion.Task;
            }
            _lockingSemaphore.Wait();
            _resolveSystemProxyCompletion = new TaskCompletionSource<string>();

            foreach (var client in SnapshotClients())
            {
                // Any exception from sending, waiting or validating is swallowed and the next
                // client is tried.
                try
                {
                    var resolveProxy = new TaskCompletionSource<string>();
                    // ProxyRequestHandler completes whichever source this field holds at that
                    // moment, so only one client's answer is awaited at a time.
                    _systemProxyResponseCompletion = resolveProxy;

                    await client.Value.SendMessage(
                        new RequestSystemProxy {Uri = uri }, _logger, cancellationToken);

                    // If no response comes within 5000 ms the wait ends with null, which is then
                    // passed to validateProxySettings like any other answer.
                    var ts = new CancellationTokenSource(5000);
                    ts.Token.Register(() => resolveProxy.TrySetResult(null));

                    var proxyUri = await _systemProxyResponseCompletion.Task;

                    if (await validateProxySettings(proxyUri))
                    {
                        _resolveSystemProxyCompletion.TrySetResult(proxyUri);
                        _resolveSystemProxyCompletion = null;
                        _lockingSemaphore.Release();
                        return proxyUri;
                    }
                }
                catch { }
            }
            
            // No client gave an accepted proxy, or none were connected, so this caller and any
            // waiting ones get null.
            _resolveSystemProxyCompletion.TrySetResult(null);
            _resolveSystemProxyCompletion = null;
            _lockingSemaphore.Release();
            return null;
        }

        /// <summary>
        /// Handles proxy address (if any) retrieved from user context
        /// </summary>
        /// <param name="response"></param>
        private void ProxyRequestHandler(SystemProxyResponse response)
        {
            _systemProxyResponseCompletion?.TrySetResult(response.ProxyUri);
        }

        private void PingMessageHandler(Ping data)
        {
            SendMessageToClientAsync(data.ClientId, new Pong());
        }
    }
}
