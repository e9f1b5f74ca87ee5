/*
 * Runs the updater helper as a tray-resident Avalonia desktop app and mirrors update, repair and
 * rollback progress received over IPC into the registered-app service and the shared main window
 * view model. Startup registers services, resolves them into static fields and loads the language.
 * It then creates the tray icon and, when the registry reports ongoing updates and no forced start
 * was stamped in the last twenty seconds, marks them failed and opens the window. Each IPC
 * callback logs its message and updates a per-app entry keyed by installation location, and
 * failures go through AppFailedToUpdate. The window is built lazily by RestoreMainWindow and
 * discarded by CloseWindow, which together also switch the app between hidden and visible on macOS
 * and Windows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using MonoMac.AppKit;
using NotificationIconSharp;
using Splat;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Briredex.Updater.Common;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.Extensions;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.ProxySettingsHelper;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.HelperCore.Extensions;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.Services;
using Briredex.Updater.HelperCore.ServiceInterfaces;
using Briredex.Updater.HelperCore.ViewModels;
using Briredex.Updater.HelperCore.Views;

namespace Briredex.Updater.HelperCore
{
    /// <summary>
    /// Most state is static so that the static window helpers and the field-initialized IPC lambdas
    /// can reach it; those lambdas read the statics when they run, not when they are created.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Created once during framework initialization and disposed in Exit.
        /// </summary>
        private NotificationIcon _notificationIcon;
        /// <summary>
        /// Null whenever no window is shown: RestoreMainWindow builds a fresh view and CloseWindow
        /// drops it, so a closed window is never reused.
        /// </summary>
        private static MainWindowView _mainWindow;

        /// <summary>
        /// Outlives each window instance; every new MainWindowView gets it as DataContext, so state
        /// shown in the window persists across close and reopen until ResetState runs.
        /// </summary>
        private static MainWindowViewModel _mainWindowViewModel;
        private static IRegisteredAppService _appService;
        private static IImageService _imageService;
        private static IAppLaunchService _appLaunchService;
        private static ITDUpdaterRegistry _registry;
        private static LoggerService _logger;
        private IPCClientService _ipcClient;

        /// <summary>
        /// May be null when the window has been closed.
        /// </summary>
        public static MainWindowView MainWindow => _mainWindow;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }
        
        public override void OnFrameworkInitializationCompleted()
        {
            // On macOS the native application is initialized with its delegate and starts hidden
            // as an accessory app, with the native menu emptied.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                NSApplication.Init();
                NSApplication.SharedApplication.Delegate = new OSXAppDelegate();
                HideApplicationInstance();
                var nativeMenus = Avalonia.Controls.NativeMenu.GetMenu(this);
                nativeMenus.Items.Clear();
            }

            // Services and view models are registered only under the classic desktop lifetime; the
            // GetRequiredService calls below depend on this registration having happened.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime)
            {
                Locator.CurrentMutable.RegisterServices(Locator.Current, AppSettingsProvider.Configuration);
                Locator.CurrentMutable.RegisterViewModels();
            }

            base.OnFrameworkInitializationCompleted();

            // These statics must be set before RegisterIPCServices runs at the end of this method,
            // because every callback dereferences them.
            _registry = Locator.Current.GetRequiredService<ITDUpdaterRegistry>();
            _imageService = Locator.Current.GetRequiredService<IImageService>();
            _appService = Locator.Current.GetRequiredService<IRegisteredAppService>();
            _ipcClient = Locator.Current.GetRequiredService<IPCClientService>();
            _appLaunchService = Locator.Current.GetRequiredService<IAppLaunchService>();

            // The language is loaded before the main view model, whose first poll builds the
            // rows' stage labels.
            Localizer.Instance.InitializeLanguage();

            _mainWindowViewModel = Locator.Current.GetRequiredService<MainWindowViewModel>();
            _logger = Locator.Current.GetRequiredService<LoggerService>();

            // The application name comes from the language loaded just above.
            Name = Localizer.Instance["SoftwareName"];

            // Guards against creating a second tray icon and a duplicate subscription.
            if (_notificationIcon is null)
            {
                _notificationIcon = new NotificationIcon(_imageService.GetSystemTrayIconPath());
                _notificationIcon.NotificationIconSelected += Icon_NotificationIconSelected;
            }

            // Updates still marked ongoing at startup are treated as interrupted: they are marked
            // failed and the current UTC time is stored per user, so a restart within twenty
            // seconds does not repeat this. The window is then opened with auto navigation off and
            // the updates section selected.
            if (ShouldForegroundOnStart())
            {
                _registry.MarkAllUpdatesAsFailed();
                var settingDateTime = DateTime.UtcNow.ToString();
                // The current user is identified throughout by the profile folder path, which is
                // also what IPC messages carry as UserIdentifier for comparison.
                var currentUser = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                _registry.AddOrUpdateUserSetting(currentUser, SettingNames.DisableCountdownUntilDate, settingDateTime);

                Dispatcher.UIThread.InvokeAsync(() => RestoreMainWindow());
                _appService.DisableAutoNavigation = true;
                _mainWindowViewModel.UpdatesSelected = true;
            }

            // Registration comes last so no message is handled before the services and view model
            // fields are populated.
            RegisterIPCServices();
        }

        /// <summary>
        /// Returns true only when the registry has ongoing updates and the stored stamp is missing,
        /// unparseable or more than twenty seconds old. Example: a stamp from 12 seconds ago gives
        /// 12 &gt; 20 false, so the method returns false; one from 25 seconds ago returns true if
        /// any update is ongoing.
        /// </summary>
        private static bool ShouldForegroundOnStart()
        {
            var currentUser = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var setting = _registry.GetUserSetting(currentUser, SettingNames.DisableCountdownUntilDate);
            var canPraseStringValue = DateTime.TryParse(setting?.SettingValue, out DateTime lastStartedTime);
            // A missing setting gives a null value, which TryParse rejects, so it counts as
            // expired.
            var didTimeoutExpire = !canPraseStringValue || (DateTime.UtcNow - lastStartedTime).TotalSeconds > 20;

            return _registry.AnyOngoingUpdates() && didTimeoutExpire;
        }

        /// <summary>
        /// Queues the window restore on the UI thread.
        /// </summary>
        private void NotificationManager_NotificationIconSelectedEvent(string notificationId)
        {
            Dispatcher.UIThread.InvokeAsync(() => RestoreMainWindow());
        }

        /// <summary>
        /// The first progress message for an unknown location only creates an entry in the
        /// Downloading stage and returns without applying its progress. Later messages map the
        /// stage name onto DownloadStage and turn Success false into DownloadFailed with the error
        /// flag set.
        /// </summary>
        private readonly IpcMessageCallback<DownloadProgress> _downloadProgressCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(DownloadProgress), data);

                var app = _appService.GetAppUpdateStatus(data.InstallationLocation);

                if (app is null)
                {
                    _appService.AddAppProgress(data.InstallationLocation,
                        data.UserIdentifier,
                        data.Version,
                        UpdateProgressStage.Downloading,
                        true);

                    return;
                }

                // Enum.Parse throws for a stage name that DownloadStage lacks; the catch below
                // logs it and the message is dropped.
                var downloadStage = (DownloadStage)(Enum.Parse(typeof(DownloadStage), data.ProcessStage));
                var updateReason = (FailureReason)(data.Success ? FailureReason.NoError : FailureReason.DownloadFailed);

                _appService.UpdateAppProgress(data.InstallationLocation,
                    downloadStage,
                    !data.Success,
                    updateReason,
                    data.Progress);
            }
            catch (Exception ex)
            {
                _logger.LogError("Download Progress Callback Failed", ex);
            }
        };

        /// <summary>
        /// Replaces any earlier entry for the location with a fresh Downloading entry. Only when
        /// the message's user matches the current profile path does it open the window and show a
        /// blocking update view titled with the app; installs for other users are only tracked.
        /// </summary>
        private readonly IpcMessageCallback<InstallationStarted> _installationStartedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(InstallationStarted), data);

                _appService.RemoveAppUpdate(data.InstallationLocation);

                var install = _appService.AddAppProgress(data.InstallationLocation,
                    data.UserIdentifier,
                    data.Version,
                    UpdateProgressStage.Downloading,
                    false);

                if (install != null)
                {
                    var currentUser = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    var messageUser = data.UserIdentifier;

                    if (messageUser.PathEquals(currentUser))
                    {
                        Dispatcher.UIThread.InvokeAsync(() => RestoreMainWindow());

                        _mainWindowViewModel.UpdateView = new UpdateViewModel(install.Title);
                        _mainWindowViewModel.IsBlockingUpdateActive = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Installation Started Callback Failed", ex);
            }
        };

        /// <summary>
        /// An app that did not exit for its update is recorded as an UpdateDeclined failure.
        /// </summary>
        private readonly IpcMessageCallback<AppExitFailure> _appExitFailureCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(AppExitFailure), data);

                AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.UpdateDeclined);
            }
            catch (Exception ex)
            {
                _logger.LogError("App Exit Failure Callback Failed", ex);
            }
        };

        /// <summary>
        /// Maps a failed installation request onto a failure reason: a badly structured update
        /// folder is shown as ApplicationStillOpen, and everything else as UpdateDeclined.
        /// </summary>
        private readonly IpcMessageCallback<InstallationRequestFailed> _installationRequestFailedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(InstallationRequestFailed), data);

                // When the text is not an enum name, TryParse leaves reason at the enum's default
                // value, and that value goes through the same comparison.
                Enum.TryParse(data.ErrorMessage, out InstallationRequestFailure reason);

                if (reason == InstallationRequestFailure.UpdateFolderNotCorrectlyStructured)
                {
                    AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.ApplicationStillOpen);
                }
                else
                {
                    AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.UpdateDeclined);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Installation Request Failed Callback Failed", ex);
            }
        };

        /// <summary>
        /// Shared failure path: it adds an entry first (version taken from the registered app's
        /// LatestVersion, or null when none is registered) so UpdateAppProgress has something to
        /// move to Finished with the error flag, the given reason and progress 100. The registry
        /// then marks the update failed.
        /// </summary>
        private static void AppFailedToUpdate(string installationLocation, string userIdentifier, FailureReason reason)
        {
            var installedApp = _appService.GetRegisteredApp(installationLocation);

            _appService.AddAppProgress(installationLocation,
                userIdentifier,
                installedApp?.LatestVersion,
                UpdateProgressStage.Downloading,
                false);

            _appService.UpdateAppProgress(installationLocation,
                UpdateProgressStage.Finished,
                true,
                reason,
                100);

            _registry.MarkUpdateAsFailed(installationLocation);
            _logger.LogError("App failed to update");
        }

        /// <summary>
        /// Handles installer progress. A successful Finished removes the entry and relaunches the
        /// app for its user, an error records UpdateFailed, and any other stage updates the entry
        /// and the blocking view. The window closes after success only if the blocking view was up
        /// when the message arrived.
        /// </summary>
        private readonly IpcMessageCallback<InstallationProgress> _installationProgressCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(InstallationProgress), data);

                // The stage name must match UpdateProgressStage exactly, otherwise Parse throws
                // and the message is only logged.
                var processStage = (UpdateProgressStage)(Enum.Parse(typeof(UpdateProgressStage), data.ProcessStage));

                // Captured before the blocking flag is cleared just below, because the closing
                // decision at the end needs the state as it was when the message arrived.
                var mainViewShown = _mainWindowViewModel.IsBlockingUpdateActive;

                if (data.Error || processStage == UpdateProgressStage.Finished)
                {
                    _mainWindowViewModel.UpdateView = null;
                    _mainWindowViewModel.IsBlockingUpdateActive = false;
                }

                var update = _appService.GetAppUpdateStatus(data.InstallationLocation);

                // A progress message can arrive without a prior start message; the entry is then
                // created directly at the reported stage.
                if (update == null)
                {
                    update = _appService.AddAppProgress(data.InstallationLocation,
                        data.UserIdentifier,
                        data.Version,
                        processStage,
                        false);
                }

                if (!data.Error && processStage == UpdateProgressStage.Finished)
                {
                    _appService.RemoveAppUpdate(data.InstallationLocation);
                    // The user and executable path come from the entry read before removal, not
                    // from the message.
                    _appLaunchService.LaunchApp(update.UserIdentifier, update.ExecutablePath);
                }
                else
                {
                    if (data.Error)
                    {
                        AppFailedToUpdate(data.InstallationLocation, update.UserIdentifier, FailureReason.UpdateFailed);
                    }
                    else
                    {
                        _appService.UpdateAppProgress(data.InstallationLocation,
                            processStage,
                            false,
                            FailureReason.NoError,
                            data.Progress);
                    }

                    // The title match keeps the blocking view tied to the app it was opened for,
                    // so progress from another install does not overwrite it.
                    if (_mainWindowViewModel?.UpdateView?.Title == update.Title)
                    {
                        _mainWindowViewModel.UpdateView.UpdateStage = processStage.ToString();
                        _mainWindowViewModel.UpdateView.Progress = data.Progress;
                    }
                }

                // A window the user opened without a blocking update stays open after an install
                // finishes.
                if (!data.Error && processStage == UpdateProgressStage.Finished && mainViewShown)
                {
                    Dispatcher.UIThread.InvokeAsync(() => CloseWindow());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Installation Progress Callback Failed", ex);
            }
        };

        /// <summary>
        /// Replaces any earlier entry with a Downloading entry whose version is the registered
        /// app's current Version rather than one taken from the message.
        /// </summary>
        private readonly IpcMessageCallback<AppRepairRequestStarted> _appRepairStartedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(AppRepairRequestStarted), data);

                _appService.RemoveAppUpdate(data.InstallationLocation);

                var install = _appService.GetRegisteredApp(data.InstallationLocation);

                _appService.AddAppProgress(data.InstallationLocation,
                   data.UserIdentifier,
                   install.Version,
                   UpdateProgressStage.Downloading,
                   false);
            }
            catch (Exception ex)
            {
                _logger.LogError("App Repair Request Started Callback Failed", ex);
            }
        };

        /// <summary>
        /// Uses the same reason mapping as failed installation requests, with a badly structured
        /// repair folder shown as ApplicationStillOpen.
        /// </summary>
        private readonly IpcMessageCallback<AppRepairRequestFailed> _appRepairRequestFailedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(AppRepairRequestFailed), data);

                Enum.TryParse(data.ErrorMessage, out AppRepairRequestFailure reason);

                if (reason == AppRepairRequestFailure.RepairFolderNotCorrectlyStructured)
                {
                    AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.ApplicationStillOpen);
                }
                else
                {
                    AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.UpdateDeclined);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("App Repair Request Failed Callback Failed", ex);
            }
        };

        /// <summary>
        /// A Repaired stage without error removes the entry and relaunches the app. Every other
        /// message updates the entry with the repair stage, the error flag and RepairFailed or
        /// NoError.
        /// </summary>
        private readonly IpcMessageCallback<AppRepairProgress> _appRepairProgressCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(AppRepairProgress), data);

                var processStage = (AppRepairStage)(Enum.Parse(typeof(AppRepairStage), data.ProcessStage));

                if (!data.Error && processStage == AppRepairStage.Repaired)
                {
                    // The entry is read before removal because removing it would lose the user and
                    // executable path needed for the launch.
                    var update = _appService.GetAppUpdateStatus(data.InstallationLocation);
                    _appService.RemoveAppUpdate(data.InstallationLocation);
                    _appLaunchService.LaunchApp(update.UserIdentifier, update.ExecutablePath);
                }
                else
                {
                    var failureReason = (FailureReason)(data.Error ? FailureReason.RepairFailed : FailureReason.NoError);

                    _appService.UpdateAppProgress(data.InstallationLocation,
                        processStage,
                        data.Error,
                        failureReason,
                        data.Progress);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("App Repair Progress Callback Failed", ex);
            }
        };

        /// <summary>
        /// Starts a rollback entry at the registered app's RollbackVersion in the RestoringBackup
        /// stage, replacing any earlier entry.
        /// </summary>
        private readonly IpcMessageCallback<RollbackStarted> _appRollbackStartedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(RollbackStarted), data);

                _appService.RemoveAppUpdate(data.InstallationLocation);

                var install = _appService.GetRegisteredApp(data.InstallationLocation);

                _appService.AddAppProgress(data.InstallationLocation,
                   data.UserIdentifier,
                   install.RollbackVersion,
                   UpdateProgressStage.RestoringBackup,
                   false);
            }
            catch (Exception ex)
            {
                _logger.LogError("App Rollback Started Callback Failed", ex);
            }
        };

        /// <summary>
        /// Only unsuccessful rollbacks are acted on; a successful finish leaves the entry as it is.
        /// The error text is parsed with InstallationRequestFailure and mapped to a reason the same
        /// way as for failed installation requests.
        /// </summary>
        private readonly IpcMessageCallback<RollbackFinished> _appRollbackFinishedCallback = data =>
        {
            try
            {
                _logger.LogIpcMessage(typeof(RollbackFinished), data);

                if (!data.Success)
                {
                    Enum.TryParse(data.ErrorMessage, out InstallationRequestFailure reason);

                    if (reason == InstallationRequestFailure.UpdateFolderNotCorrectlyStructured)
                    {
                        AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.ApplicationStillOpen);
                    }
                    else
                    {
                        AppFailedToUpdate(data.InstallationLocation, data.UserIdentifier, FailureReason.UpdateDeclined);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Rollback Finisher Callback Failed", ex);
            }
        };

        /// <summary>
        /// Answers a proxy lookup for the requested URI with the resolved system proxy; the send is
        /// started and not awaited.
        /// </summary>
        private void SystemProxyRequestHandler(RequestSystemProxy messageData)
        {
            var proxyAddress = SystemProxyResolver.ResolveSystemProxy(messageData.Uri);

            _ipcClient.SendMessageAsync(new SystemProxyResponse { ProxyUri = proxyAddress });
        }

        /// <summary>
        /// Starts the client without awaiting it, then registers the handlers. The callbacks are
        /// kept in fields so the same delegate instances can later be passed to
        /// UnRegisterIpcMessageHandler.
        /// </summary>
        private void RegisterIPCServices()
        {
            _ipcClient.ExecuteAsync();
            _ipcClient.RegisterIpcMessageHandler(_installationStartedCallback);
            _ipcClient.RegisterIpcMessageHandler(_installationRequestFailedCallback);
            _ipcClient.RegisterIpcMessageHandler(_appExitFailureCallback);
            _ipcClient.RegisterIpcMessageHandler(_downloadProgressCallback);
            _ipcClient.RegisterIpcMessageHandler(_installationProgressCallback);
            _ipcClient.RegisterIpcMessageHandler(_appRepairStartedCallback);
            _ipcClient.RegisterIpcMessageHandler(_appRepairRequestFailedCallback);
            _ipcClient.RegisterIpcMessageHandler(_appRepairProgressCallback);
            _ipcClient.RegisterIpcMessageHandler(_appRollbackStartedCallback);
            _ipcClient.RegisterIpcMessageHandler(_appRollbackFinishedCallback);
            _ipcClient.RegisterIpcMessageHandler(new IpcMessageCallback<RequestSystemProxy>(SystemProxyRequestHandler));
        }

        /// <summary>
        /// Disconnects first, then removes each handler registered by RegisterIPCServices.
        /// </summary>
        private void UnregisterIPCServices()
        {
            _ipcClient.Disconnect();
            _ipcClient.UnRegisterIpcMessageHandler(_installationStartedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_installationRequestFailedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appExitFailureCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_downloadProgressCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_installationProgressCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appRepairStartedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appRepairRequestFailedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appRepairProgressCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appRollbackStartedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(_appRollbackFinishedCallback);
            _ipcClient.UnRegisterIpcMessageHandler(new IpcMessageCallback<RequestSystemProxy>(SystemProxyRequestHandler));
        }

        /// <summary>
        /// Must run on the UI thread, which is why every caller dispatches to it. It creates the
        /// window on first use or after a close, makes it the lifetime's main window, shows and
        /// focuses it, then brings the process forward for the platform.
        /// </summary>
        public static void RestoreMainWindow()
        {
            var classicDesktop = Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;

            if (_mainWindow == null)
            {
                _mainWindow = new MainWindowView
                {
                    DataContext = _mainWindowViewModel,
                    Icon = new WindowIcon(_imageService.GetApplicationIconPath())
                };

                _mainWindow.Closing += MainWindow_Closing;
                // The window is forced to the normal state instead of opening minimized or
                // maximized.
                _mainWindow.WindowState = WindowState.Normal;
            }

            // After CloseWindow discards the old instance, the lifetime still points at it, so the
            // new window replaces it here.
            if (classicDesktop?.MainWindow != _mainWindow)
            {
                classicDesktop.MainWindow = _mainWindow;
            }

            _mainWindow.Show();
            _mainWindow.BringIntoView();
            _mainWindow.Focus();

            ShowApplicationInstance();
        }

        /// <summary>
        /// Unhooks and disposes the tray icon, stops IPC and then shuts down the desktop lifetime;
        /// with a different lifetime the final call does nothing.
        /// </summary>
        public void Exit()
        {
            if (_notificationIcon != null)
            {
                _notificationIcon.NotificationIconSelected -= Icon_NotificationIconSelected;
                _notificationIcon.Dispose();
                NotificationManager.NotificationIconSelectedEvent -= NotificationManager_NotificationIconSelectedEvent;
            }

            UnregisterIPCServices();

            (Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
        }

        /// <summary>
        /// On macOS it activates the first running Dock application, which moves focus away from
        /// this app. It then sets the Accessory policy, so the app has no Dock icon or menu bar. On
        /// other platforms it does nothing.
        /// </summary>
        public static void HideApplicationInstance()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                var processes = NSRunningApplication.GetRunningApplications("com.apple.dock");
                foreach (var process in processes)
                {
                    process.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
                    break;
                }
                NSApplication.SharedApplication.ActivationPolicy
                 = NSApplicationActivationPolicy.Accessory;
            }
        }

        /// <summary>
        /// On macOS it goes through the Dock first, then switches to the Regular policy and
        /// activates this app, so it returns to the Dock and takes focus. On Windows it brings the
        /// window's native handle to the foreground, so _mainWindow must already exist.
        /// </summary>
        public static void ShowApplicationInstance()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                var processes = NSRunningApplication.GetRunningApplications("com.apple.dock");
                foreach (var process in processes)
                {
                    process.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
                    break;
                }
                NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                WindowsFocus.SetForegroundWindow(_mainWindow.TryGetPlatformHandle().Handle);
            }
        }

        /// <summary>
        /// Hides and forgets the window, so the next restore builds a new one. It then resets the
        /// view model, turns auto navigation back on and hides the app again.
        /// </summary>
        public static void CloseWindow()
        {
            if (_mainWindow != null)
            {
                _mainWindow.Hide();
                // The handler is removed before the reference is dropped, so the discarded window
                // keeps no link back into this class.
                _mainWindow.Closing -= MainWindow_Closing;
                _mainWindow = null;
            }

            _mainWindowViewModel.ResetState();
            _appService.DisableAutoNavigation = false;

            HideApplicationInstance();
        }

        /// <summary>
        /// The close is not cancelled, so the window still closes; queuing CloseWindow afterwards
        /// clears the shared state and lets the next restore build a new window.
        /// </summary>
        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Dispatcher.UIThread.InvokeAsync(() => CloseWindow());
        }

        /// <summary>
        /// Uses Post rather than InvokeAsync, so the tray event returns at once. Auto navigation is
        /// switched off before the window is restored.
        /// </summary>
        private void Icon_NotificationIconSelected(NotificationIcon icon)
        {
            Dispatcher.UIThread.Post(() =>
            {
                _appService.DisableAutoNavigation = true;

                RestoreMainWindow();
            });
        }
    }
}
