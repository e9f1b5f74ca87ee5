/*
 * Represents one installed app in the registered list: it copies the title, version, icon,
 * channel, platform and rollback version from a RegisteredApp. The constructor works out once
 * which actions the row offers. Each of the three commands builds an IPC request for this
 * installation location and sends it through IPCClientService with a two-second cancellation
 * token. Any exception is logged through LoggerService and not rethrown, so the command's task
 * completes normally. Dispose releases the icon bitmap and clears the text fields.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using ReactiveUI;
using Splat;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.Services;
using Briredex.Updater.HelperCore.ServiceInterfaces;
using static ReactiveUI.ReactiveCommand;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class RegisteredAppViewModel : ViewModelBase
    {
        private string _title;
        private string _version;
        private readonly string _channel;
        private readonly string _platform;
        private readonly string _rollbackVersion;
        private Bitmap _icon;
        private bool _updateAvailable;
        private bool _isFaulted;

        private bool _showRollbackOption;
        private bool _showUpdateOption;
        private bool _showManagementOptions;


        private readonly IPCClientService _ipcService;
        private readonly LoggerService _logger;

        public RegisteredAppViewModel(RegisteredApp app, bool isFaulted)
        {
            InstallationLocation = app.InstallationLocation;
            Title = app.Title;
            Version = app.Version;
            Icon = app.Icon;
            IsFaulted = isFaulted;
            UpdateAvailable = app.UpdateAvailable;
            // Services are taken from Locator.Current rather than passed in. The app service is
            // needed only for the update-status check below.
            var _registeredAppService = Locator.Current.GetService<IRegisteredAppService>();
            _ipcService = Locator.Current.GetService<IPCClientService>();
            _logger = Locator.Current.GetService<LoggerService>();

            _channel = app.Channel;
            _platform = app.Platform;
            // These three values feed the repair and rollback requests. The flags that follow are
            // then fixed. Management options show when GetAppUpdateStatus returns null or the row
            // is faulted. Update shows when LatestVersion is non-blank and differs from Version
            // ignoring case, so 2.2 against 2.1 shows it and 2.1 against 2.1 does not. Rollback
            // uses the same rule with RollbackVersion.
            _rollbackVersion = app.RollbackVersion;

            // If not updating
            ShowManagementOptions = _registeredAppService.GetAppUpdateStatus(InstallationLocation) == null || isFaulted;
            // If update available
            ShowUpdateOption = !string.IsNullOrWhiteSpace(app.LatestVersion)
                                               && !app.LatestVersion.Equals(app.Version, StringComparison.OrdinalIgnoreCase);
            // If rollback available
            ShowRollbackOption = !string.IsNullOrWhiteSpace(app.RollbackVersion) && !app.RollbackVersion.Equals(app.Version, StringComparison.OrdinalIgnoreCase);



            // Each command runs its async method as a task that the view can bind to and invoke.
            StartAppUpdate = CreateFromTask(DoUpdate);
            StartAppRepair = CreateFromTask(DoRepair);
            StartAppRollback = CreateFromTask(DoRollback);
        }

        public string InstallationLocation { get; private set; }

        public string Title
        {
            get => _title;
            private set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public string Version
        {
            get => _version;
            private set => this.RaiseAndSetIfChanged(ref _version, value);
        }

        public bool IsFaulted
        {
            get => _isFaulted;
            set => this.RaiseAndSetIfChanged(ref _isFaulted, value);
        }

        public Bitmap Icon
        {
            get => _icon;
            private set => this.RaiseAndSetIfChanged(ref _icon, value);
        }

        /// <summary>
        /// Evaluated on each read from the two fields. UpdateAvailable has only a setter, so its
        /// value is read only here, and a faulted row never shows the message.
        /// </summary>
        public bool ShouldShowUpdateAvailableMessage => _updateAvailable && !_isFaulted;

        public bool UpdateAvailable
        {
            set => this.RaiseAndSetIfChanged(ref _updateAvailable, value);
        }

        public bool ShowManagementOptions
        {
            get => _showManagementOptions;
            set => this.RaiseAndSetIfChanged(ref _showManagementOptions, value);
        }
        public bool ShowUpdateOption
        {
            get => _showUpdateOption;
            set => this.RaiseAndSetIfChanged(ref _showUpdateOption, value);
        }
        public bool ShowRollbackOption
        {
            get => _showRollbackOption;
            set => this.RaiseAndSetIfChanged(ref _showRollbackOption, value);
        }

        /// <summary>
        /// Releases the icon bitmap and sets the icon, title and version fields to null directly,
        /// without raising change notifications.
        /// </summary>
        public void Dispose()
        {
            _icon.Dispose();
            _icon = null;
            _title = null;
            _version = null;
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> StartAppUpdate { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> StartAppRepair { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> StartAppRollback { get; }

        /// <summary>
        /// Only the installation location is sent; the request names no version.
        /// </summary>
        private async Task DoUpdate()
        {
            try
            {
                var messageToSend = new RequestInstallLatestVersion()
                {
                    InstallationLocation = this.InstallationLocation
                };

                // The token source cancels after two seconds. If the send throws, including on
                // cancellation, the catch below logs it.
                await _ipcService.SendMessageAsync(messageToSend, new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2)).Token);
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to update app {this.InstallationLocation}", e);
            }
        }

        private async Task DoRepair()
        {
            try
            {
                // Sends the installed version from the _version field, together with the channel
                // and platform, for the same location.
                var messageToSend = new RequestAppRepair()
                {
                    InstallationLocation = this.InstallationLocation,
                    ChannelId = this._channel,
                    PlatformId = this._platform,
                    Version = this._version
                };

                await _ipcService.SendMessageAsync(messageToSend, new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2)).Token);
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to repair app {this.InstallationLocation}", e);
            }
        }

        private async Task DoRollback()
        {
            try
            {
                // The user's profile path is sent as the request's user identifier.
                var userFolder =
                    System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.UserProfile);
                // Asks for the rollback version captured in the constructor. UserIdentifier is set
                // through the IMessage interface after the object initializer.
                var messageToSend = new RequestAppRollback
                {
                    InstallationLocation = InstallationLocation,
                    ChannelId = _channel,
                    PlatformId = _platform,
                    Version = _rollbackVersion
                };
                ((IMessage)messageToSend).UserIdentifier = userFolder;

                await _ipcService.SendMessageAsync(messageToSend,
                    new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2))
                        .Token);
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to rollback app {this.InstallationLocation}", e);
            }
        }
    }
}
