/*
 * Backs the view of an app whose update failed and lets the user retry it. The constructor copies
 * the app's location, version, channel, platform and failure reason into fields. The retry command
 * later sends those values back over the IPC client as an installation request. Because the
 * strings are read only once, a retry uses them as they were when this view model was built.
 */
using System.Threading.Tasks;
using System.Threading;
using System;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.Services;
using Splat;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using ReactiveUI;
using System.Reactive;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class FailedAppUpdateViewModel : UpdatingAppViewModel
    {
        private readonly IPCClientService _ipcService;

        private readonly string _installationLocation;
        private readonly string _version;
        private readonly string _channel;
        private readonly string _platform;

        private readonly FailureReason _failureReason;

        private readonly LoggerService _logger;

        public FailedAppUpdateViewModel(UpdateApp app) : base(app)
        {
            _ipcService = Locator.Current.GetService<IPCClientService>();
            _logger = Locator.Current.GetService<LoggerService>();
            _installationLocation = app.InstallationLocation;
            // Version here is the inherited property, read after the base constructor has run, and
            // not a member of app.
            _version = Version;
            _channel = app.Channel;
            _platform = app.Platform;
            _failureReason = app.Progress.ReasonForFailure;
            // CreateFromTask runs DoRetry asynchronously, and ReactiveUI keeps the command from
            // executing again while a retry is still running.
            OnRetryPress = ReactiveCommand.CreateFromTask(DoRetry);
        }

        public string FailureReason => _failureReason.ToString();

        public ReactiveCommand<Unit, Unit> OnRetryPress { get; }

        private async Task DoRetry()
        {
            try
            {
                RequestInstallation requestInstallation = new RequestInstallation()
                {
                    InstallationLocation = _installationLocation,
                    Version = _version,
                    ChannelId = _channel,
                    PlatformId = _platform
                };
                // The send is cancelled if it has not finished within two seconds.
                var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await _ipcService.SendMessageAsync(requestInstallation, timeout.Token);
            }
            catch (Exception e)
            {
                // Any exception from the send, including one raised by cancellation, is logged
                // here and not rethrown, so the retry command completes without faulting.
                _logger.LogError("Failed to update app " + _installationLocation, e);
            }
        }
    }
}
