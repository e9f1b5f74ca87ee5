/*
 * Tracks which connected app clients belong to which registered installation, so the updater can
 * message them, decide whether an update may go ahead and wait for them to exit. A RegisterApp
 * message records the installation in the registry and adds a client pair to an in-memory list,
 * and a disconnect removes that client's pairs. Queries copy the matching pairs under the list's
 * lock and match them by installation location, so later sends and registry lookups run outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.Common.Extensions;

namespace Briredex.Updater.UpdaterCore
{
    /// <summary>
    /// Handles communication between app and service
    /// Callers do get authenticated through the client token, however the IPC connection could be impersonated by another process
    /// This service handles this by checking whether the client requesting update is from the matching install location in 
    /// config registry.
    /// </summary>
    public class AppIpcMessengerService : IPCServerService
    {
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        /// <summary>
        /// One entry is added per RegisterApp message, with duplicates kept, and every entry for a
        /// client is removed when it disconnects; all access locks the list itself.
        /// </summary>
        private readonly List<RegistrationClientPair> _registeredClients = new List<RegistrationClientPair>();

        /// <summary>
        /// int.Parse throws if AppServiceThreads is missing or not a number, so construction fails.
        /// </summary>
        public AppIpcMessengerService(ILogger logger, IConfiguration configuration, ITDUpdaterRegistry registry) : base(logger, configuration["NamedPipeConfig:AppServicePipe"], int.Parse(configuration["NamedPipeConfig:AppServiceThreads"]))
        {
            _tdUpdaterRegistry = registry;
            ClientDisconnected += AppIpcMessengerService_ClientDisconnected;
            RegisterIpcMessageHandler<RegisterApp>(RegisterAppHandler);
            RegisterIpcMessageHandler<Ping>(PingMessageHandler);
        }

        private void RegisterAppHandler(RegisterApp data)
        {
            _tdUpdaterRegistry.RegisterInstallation(data);
            lock (_registeredClients)
            {
                _registeredClients.Add(new RegistrationClientPair
                {
                    ClientId = data.ClientId, 
                    RegistrationId = data.InstallationLocation,
                    UserIdentifier = data.UserIdentifier
                });
            }
            SendMessageToClientAsync(data.ClientId, new RegisterAppComplete());
        }

        /// <summary>
        /// The registered clients that match, copied under the lock that guards the list.
        /// </summary>
        private List<RegistrationClientPair> RegisteredClientsWhere(Func<RegistrationClientPair, bool> match)
        {
            lock (_registeredClients)
                return _registeredClients.Where(match).ToList();
        }

        private void AppIpcMessengerService_ClientDisconnected(string clientId)
        {
            lock (_registeredClients)
            {
                _registeredClients.RemoveAll(obj => obj.ClientId == clientId);
            }
        }
        
        public void BroadcastToProductClients(RegisteredInstallation installation, IMessage message)
        {
            if (installation == null || message == null)
            {
                return;    
            }

            // Clients are chosen by installation directory rather than by client ID, so every app
            // instance from that location gets the message.
            var clients = RegisteredClientsWhere(cli => cli.RegistrationId.DirectoryEquals(installation.InstallationLocation));

            foreach (var client in clients)
            {
                SendMessageToClientAsync(client.ClientId, message);
            }
        }

        public RegisteredInstallation GetRegisteredInstallationForClient(string clientId)
        {
            // Only the first pair for the client is used, and its location is then looked up again
            // in the registry, so the result is null if the client never registered or the
            // registry no longer holds that location.
            var registrationId = RegisteredClientsWhere(rcli => rcli.ClientId.PathEquals(clientId)).FirstOrDefault();

            if (registrationId != null)
            {
                return _tdUpdaterRegistry.GetRegisteredInstallations().Where(ri => ri.InstallationLocation.DirectoryEquals(registrationId.RegistrationId)).FirstOrDefault();
            }
            
            return null;
        }

        public (bool Success, bool DifferentUser) CanUpdateApplication(RegisteredInstallation installation, string userIdentifier, string clientId)
        {
            // The caller's own client is left out, so Success is true only when no other client
            // from the same installation is connected; DifferentUser is true when any of those
            // others has a user identifier that differs from the given one.
            var clients = RegisteredClientsWhere(t => t.RegistrationId.DirectoryEquals(installation.InstallationLocation) && t.ClientId != clientId);
            var diff = clients.Any(c => !c.UserIdentifier.DirectoryEquals(userIdentifier));
            return (!clients.Any(), diff);
        }
        
        public Task<bool> WaitForClientsClosed(RegisteredInstallation installation, int timeout, CancellationToken token)
        {
            return Task.Run(() =>
            {
                // The sleep comes before each check, so a timeout of 3500 gives checks at about 1,
                // 2, 3 and 4 seconds before returning false; cancellation is seen only after a
                // sleep and wins over an empty list.
                while (timeout > 0)
                {
                    Thread.Sleep(1000);
                    timeout -= 1000;
                    var clients = RegisteredClientsWhere(t => t.RegistrationId.DirectoryEquals(installation.InstallationLocation));

                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }
                    
                    if (clients.Count == 0)
                    {
                        return true;
                    }
                }

                return false;
            });
        }
        
        private void PingMessageHandler(Ping data)
        {
            SendMessageToClientAsync(data.ClientId, new Pong());
        }
    }
}
