/*
 * Sends updater status over two IPC channels: an app messenger that reaches product clients of a
 * registered installation, and a helper messenger. As a hosted background service it runs both
 * messengers' loops side by side with the same stopping token, and its own task ends only when
 * both have ended. Download events and update offers go to both channels. Installation progress,
 * rollback and repair events go only to the helper, except installation-request failures, which
 * also go to the app client. Each notify method builds one message object and passes that same
 * instance to every target, either by client id or as a broadcast.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using System;

namespace Briredex.Updater.UpdaterCore
{
    public class IPCUpdaterService : BackgroundService
    {
        /// <summary>
        /// Created in the constructor rather than injected, so each IPCUpdaterService has its own
        /// app messenger built from the shared logger, configuration and registry.
        /// </summary>
        private readonly AppIpcMessengerService _appService;
        /// <summary>
        /// Also created in the constructor. Unlike the app messenger it gets no registry.
        /// </summary>
        private readonly HelperIPCMessengerService _helperService;
        private readonly ITDUpdaterRegistry _tdUpdaterRegistry;
        private readonly ConfigSettingsManager _settingsManager;
        public IPCUpdaterService(
            ILogger<IPCUpdaterService> logger,
            IConfiguration configuration,
            ITDUpdaterRegistry registry,
            ConfigSettingsManager settingsManager)
        {
            _tdUpdaterRegistry = registry;

            _appService = new AppIpcMessengerService(logger, configuration, registry);
            _helperService = new HelperIPCMessengerService(logger, configuration);
            _settingsManager = settingsManager;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // WhenAll keeps the hosted task running until both loops finish. If either faults, the
            // combined task faults, but only after the other one has also completed.
            return Task.WhenAll(
                _appService.ExecuteAsync(stoppingToken),
                _helperService.ExecuteAsync(stoppingToken));
        }


        public void RegisterAppIpcMessageHandler<T>(IpcMessageCallback<T> messageHandler) where T : IMessage
        {
            _appService.RegisterIpcMessageHandler(messageHandler);
        }

        public void UnRegisterAppIpcMessageHandler<T>(IpcMessageCallback<T> messageHandler) where T : IMessage
        {
            // Removes the handler from the app messenger only. A handler added through
            // RegisterIpcMessageHandler stays registered with the helper.
            _appService.UnRegisterIpcMessageHandler(messageHandler);
        }

        public RegisteredInstallation GetRegisteredInstallation(string installationLocation)
        {
            // Pure pass-through to the registry, which looks the installation up by its location
            // string.
            return _tdUpdaterRegistry.GetRegisteredInstallation(installationLocation);
        }

        /// <summary>
        /// BLOCKING! Used via Helper IPC to proxy web request via the main application
        /// </summary>
        public Task<string> SendSystemProxyRequests(string uri, Func<String, Task<bool>> validateProxySettings)
        {
            return _helperService.SendSystemProxyRequests(uri, validateProxySettings);
        }
        public void RegisterHelperIpcMessageHandler<T>(IpcMessageCallback<T> messageHandler) where T : IMessage
        {
            _helperService.RegisterIpcMessageHandler(messageHandler);
        }
        public void RegisterIpcMessageHandler<T>(IpcMessageCallback<T> messageHandler) where T : IMessage
        {
            // Registers the same callback on both channels, so a message of type T arriving from
            // either side reaches this one handler.
            RegisterAppIpcMessageHandler(messageHandler);
            RegisterHelperIpcMessageHandler(messageHandler);
        }

        /// <summary>
        /// can and inProcess come straight from the app messenger: no other client of the
        /// installation is open, and whether an open one belongs to another user.
        /// </summary>
        public (bool can, bool inProcess) CanUpdateApplication(RegisteredInstallation installation, string userIdentifier, string clientId)
        {
            return _appService.CanUpdateApplication(installation, userIdentifier, clientId);
        }
        public Task<bool> WaitForClientsClosed(RegisteredInstallation installation, int timeout, CancellationToken token)
        {
            return _appService.WaitForClientsClosed(installation, timeout, token);
        }

        public void DownloadStarted(RegisteredInstallation installation, string version)
        {
            // Start event: progress is fixed at 0 and Complete is false. ProcessStage carries the
            // enum member's name as text, here "Start".
            var downloadProgress = new DownloadProgress()
            {
                InstallationLocation = installation.InstallationLocation,
                Version = version,
                ProcessStage = DownloadStage.Start.ToString(),
                Progress = 0,
                ErrorMessage = string.Empty,
                Success = true,
                Complete = false
            };

            // Product clients of this installation get the event from the app messenger, and the
            // helper gets it as a broadcast. Nothing returned by either call is observed here.
            _appService.BroadcastToProductClients(installation, downloadProgress);
            _helperService.BroadcastMessageAsync(downloadProgress);
        }
        public void DownloadProgress(RegisteredInstallation installation, string version, DownloadStage processStage, int progress)
        {
            // The progress value is forwarded as given, and nothing here clamps it to 0–100. The
            // stage name comes from whichever DownloadStage the caller passes.
            var downloadProgress = new DownloadProgress()
            {
                InstallationLocation = installation.InstallationLocation,
                Version = version,
                ProcessStage = processStage.ToString(),
                Progress = progress,
                ErrorMessage = string.Empty,
                Success = true,
                Complete = false
            };

            _appService.BroadcastToProductClients(installation, downloadProgress);
            _helperService.BroadcastMessageAsync(downloadProgress);
        }

        public void DownloadFinished(RegisteredInstallation installation, string version, bool success, string errorMessage)
        {
            // Finish always reports Progress 100 and Complete true, even when success is false.
            // Receivers must check Success and ErrorMessage to tell a failed download from a good
            // one.
            var downloadProgress = new DownloadProgress()
            {
                InstallationLocation = installation.InstallationLocation,
                Version = version,
                ProcessStage = DownloadStage.Finish.ToString(),
                Progress = 100,
                ErrorMessage = errorMessage,
                Success = success,
                Complete = true
            };

            _appService.BroadcastToProductClients(installation, downloadProgress);
            _helperService.BroadcastMessageAsync(downloadProgress);
        }

        public void NoUpdateAvailable(string clientId, string installationLocation)
        {
            // AutoCheckEnabled is read from the settings manager when the message is built, so it
            // reflects the setting at send time.
            var noUpdateavailable = new NoUpdateAvailable
            {
                InstallationLocation = installationLocation,
                AutoCheckEnabled = _settingsManager.Auto_Check
            };
            // This is a reply to one client id, sent through both messengers with the same id.
            _appService.SendMessageToClientAsync(clientId, noUpdateavailable);
            _helperService.SendMessageToClientAsync(clientId, noUpdateavailable);
        }
        public void NoUpdateReadyToInstall(string clientId, string installationLocation)
        {
            var noUpdateavailable = new NoUpdateReadyToInstall
            {
                InstallationLocation = installationLocation,
                AutoCheckEnabled = _settingsManager.Auto_Check
            };
            _appService.SendMessageToClientAsync(clientId, noUpdateavailable);
            _helperService.SendMessageToClientAsync(clientId, noUpdateavailable);
        }
        internal void InstallationStarted(RegisteredInstallation registeredInstallation, string userIdentifier, string version)
        {
            // Only the helper is notified. Product clients on the app channel get no
            // installation-started message from this method.
            var message = new InstallationStarted()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                UserIdentifier = userIdentifier,
                Version = version
            };

            _helperService.BroadcastMessageAsync(message);
        }
        internal void InstallationRequestFailed(RegisteredInstallation registeredInstallation, string userIdentifier, string clientId, InstallationRequestFailure errorMsg)
        {
            // The null-conditional lets this run without a resolved installation, sending a null
            // location. ErrorMessage is the failure enum member's name.
            var message = new InstallationRequestFailed()
            {
                InstallationLocation = registeredInstallation?.InstallationLocation,
                UserIdentifier = userIdentifier,
                ErrorMessage = errorMsg.ToString(),
            };

            // Unlike the other installation events, this failure also goes to the requesting app
            // client.
            _appService.SendMessageToClientAsync(clientId, message);
            _helperService.SendMessageToClientAsync(clientId, message);
        }
        internal void InstallationProgress(RegisteredInstallation registeredInstallation, string version, UpdateProgressStage installationStage, int progress, bool error)
        {
            // Installation progress flags failure with Error, whereas download progress uses
            // Success.
            var message = new InstallationProgress()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                Version = version,
                ProcessStage = installationStage.ToString(),
                Progress = progress,
                ErrorMessage = string.Empty,
                Error = error,
                Complete = false
            };

            _helperService.BroadcastMessageAsync(message);
        }

        internal void InstallationCompleted(RegisteredInstallation registeredInstallation, bool error, string message = "")
        {
            // Version is left unset. The stage is UpdateCompleted, with Progress 100 and Complete
            // true, whether or not error is set.
            var progressMessage = new InstallationProgress()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                ProcessStage = UpdateProgressStage.UpdateCompleted.ToString(),
                Progress = 100,
                ErrorMessage = message,
                Error = error,
                Complete = true
            };
            _helperService.BroadcastMessageAsync(progressMessage);
        }

        public void UpdateAvailable(RegisteredInstallation installation, string Version)
        {
            // Product, InstalledVersion and its ProductChannel are dereferenced directly, so an
            // installation missing any of them throws NullReferenceException here.
            var message = new UpdateAvailable()
            {
                InstallationLocation = installation.InstallationLocation,
                AutoCheckEnabled = _settingsManager.Auto_Check,
                ProductId = installation.Product.ProductName,
                PlatformId = installation.InstalledVersion.ProductChannel.Platform,
                ChannelId = installation.InstalledVersion.ProductChannel.Channel,
                Version = Version
                
        };
            _appService.BroadcastToProductClients(installation, message);
            _helperService.BroadcastMessageAsync(message);
        }
        public void UpdateReadyToInstall(RegisteredInstallation installation, string Version)
        {
            // Carries the same fields as UpdateAvailable; only the message type differs.
            var message = new UpdateReadyToInstall()
            {
                InstallationLocation = installation.InstallationLocation,
                AutoCheckEnabled = _settingsManager.Auto_Check,
                ProductId = installation.Product.ProductName,
                PlatformId = installation.InstalledVersion.ProductChannel.Platform,
                ChannelId = installation.InstalledVersion.ProductChannel.Channel,
                Version = Version
            };
            _appService.BroadcastToProductClients(installation, message);
            _helperService.BroadcastMessageAsync(message);
        }
        /// <summary>
        /// Overload for a single requester: it builds the same message but sends it by client id
        /// instead of broadcasting to product clients.
        /// </summary>
        public void UpdateReadyToInstall(string clientId, RegisteredInstallation installation, string Version)
        {
            var message = new UpdateReadyToInstall()
            {
                InstallationLocation = installation.InstallationLocation,
                AutoCheckEnabled = _settingsManager.Auto_Check,
                ProductId = installation.Product.ProductName,
                PlatformId = installation.InstalledVersion.ProductChannel.Platform,
                ChannelId = installation.InstalledVersion.ProductChannel.Channel,
                Version = Version
            };
            _appService.SendMessageToClientAsync(clientId, message);
            _helperService.SendMessageToClientAsync(clientId, message);
        }

        public void SendAppExitRequest(string clientId)
        {
            // Goes only through the app messenger; the helper channel receives no exit request.
            var exitMessage = new RequestAppExit();
            _appService.SendMessageToClientAsync(clientId, exitMessage);
        }

        internal void RollbackRequestStarted(RegisteredInstallation registeredInstallation, string userIdentifier)
        {
            var message = new RollbackStarted()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                UserIdentifier = userIdentifier
            };

            _helperService.BroadcastMessageAsync(message);
        }

        /// <summary>
        /// Takes a bare location string rather than an installation, so no registry entry is needed
        /// to report the result.
        /// </summary>
        internal void RollbackRequestFinished(string installationLocation, bool success, string errorMsg)
        {
            var rollbackFinished = new RollbackFinished()
            { 
                InstallationLocation = installationLocation,
                Success = success,
                ErrorMessage = errorMsg

            };
            _helperService.BroadcastMessageAsync(rollbackFinished);
        }

        internal void RollbackRequestFailed(RegisteredInstallation registeredInstallation, string userIdentifier, RollbackRequestFailure errorMsg)
        {
            // The null-conditional allows a null installation, as in the other request-failure
            // methods, and the failure goes to the helper as a broadcast.
            var message = new RollbackRequestFailed()
            {
                InstallationLocation = registeredInstallation?.InstallationLocation,
                UserIdentifier = userIdentifier,
                ErrorMessage = errorMsg.ToString(),
            };

            _helperService.BroadcastMessageAsync(message);
        }
        internal void AppRepairRequestFailed(RegisteredInstallation registeredInstallation, string userIdentifier, string clientId, AppRepairRequestFailure errorMsg)
        {
            var message = new AppRepairRequestFailed()
            {
                InstallationLocation = registeredInstallation?.InstallationLocation,
                UserIdentifier = userIdentifier,
                ErrorMessage = errorMsg.ToString(),
            };

            // Sent only to the requesting client and only through the helper messenger, unlike
            // InstallationRequestFailed, which also uses the app messenger.
            _helperService.SendMessageToClientAsync(clientId, message);
        }
        internal void AppRepairStarted(RegisteredInstallation registeredInstallation, string userIdentifier)
        {
            var message = new AppRepairRequestStarted()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                UserIdentifier = userIdentifier,
            };

            _helperService.BroadcastMessageAsync(message);
        }
        internal void AppRepairProgress(RegisteredInstallation registeredInstallation, Common.Models.AppRepairStage repairStage, int progress, bool error)
        {
            // Repair stages are sent as AppRepairStage names, and the error flag is Error as in
            // installation progress.
            var message = new AppRepairProgress()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                ProcessStage = repairStage.ToString(),
                Progress = progress,
                ErrorMessage = string.Empty,
                Error = error,
                Complete = false
            };

            _helperService.BroadcastMessageAsync(message);
        }

        internal void AppRepairCompleted(RegisteredInstallation registeredInstallation, bool error, string message = "")
        {
            // The stage text is UpdateProgressStage.UpdateCompleted, the same string
            // InstallationCompleted sends. Progress 100 and Complete true mark the end of the
            // repair.
            var progressMessage = new Common.IPC.UpdaterMessages.AppRepairProgress()
            {
                InstallationLocation = registeredInstallation.InstallationLocation,
                ProcessStage = UpdateProgressStage.UpdateCompleted.ToString(),
                Progress = 100,
                ErrorMessage = message,
                Error = error,
                Complete = true
            };
            _helperService.BroadcastMessageAsync(progressMessage);
        }
    }
}
