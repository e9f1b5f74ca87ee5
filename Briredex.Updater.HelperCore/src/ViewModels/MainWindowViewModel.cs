/*
 * Drives the main updater window by holding the two app lists, the modal flags and the About
 * dialog that the views bind to. The parameterless constructor resolves services through the
 * resolver constructor and then starts three BackgroundProcess jobs. LoadState rebuilds the list
 * view models from IRegisteredAppService, CheckIn records the user's check-in time in the
 * registry, and CheckSettings re-reads configuration into EnablePreferences and PreferencesWindow.
 * Properties raise ReactiveUI change notifications, so the lists are swapped as whole objects
 * rather than edited in place. Dispose releases the three jobs, which exist only when the
 * parameterless constructor ran; that is why Dispose checks for null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using ReactiveUI;
using Splat;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.Process;
using Briredex.Updater.HelperCore.Services;
using Briredex.Updater.HelperCore.ServiceInterfaces;
using Briredex.Updater.HelperCore.Views;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class MainWindowViewModel : ViewModelBase, IDisposable
    {
        private RegisteredAppListViewModel _registeredApps;
        private UpdatingAppsListViewModel _updatingApps;
        private UpdateViewModel _updateView;
        private LocalizationWindowViewModel _localizationWindow;
        private PreferencesWindowViewModel _preferencesWindow;

        /// <summary>
        /// Non-null only while an About window exists; OnAboutClose resets it, so the next
        /// OnAboutOpen builds a fresh window.
        /// </summary>
        private AboutWindowView _aboutWindow;
        private readonly ITDUpdaterRegistry _registry;
        private readonly IImageService _imageService;
        private readonly IRegisteredAppService _appService;
        private readonly IConfigSettingsManager _configManager;

        /// <summary>
        /// Created only by the parameterless constructor, so these stay null when the resolver
        /// constructor is called directly.
        /// </summary>
        private readonly BackgroundProcess _backgroundProcess;
        private readonly BackgroundProcess _checkinProcess;
        private readonly BackgroundProcess _settingsSyncProcess;

        private bool _updatesSelected;
        private bool _showUpdating;
        private bool _anyFailed;
        private bool _isLocalizationModalVisible;
        private bool _isPreferencesModalVisible;
        private bool _isBlockingUpdateActive;
        private bool _enablePreferences;
        private string _displayLanguage;


        /// <summary>
        /// Takes every dependency from the given resolver but starts no background jobs.
        /// EnablePreferences is seeded from AlterDBSettings, and a false value there also keeps the
        /// preferences modal hidden.
        /// </summary>
        public MainWindowViewModel(IReadonlyDependencyResolver iocContainer)
        {
            _imageService = iocContainer.GetService<IImageService>();
            _appService = iocContainer.GetService<IRegisteredAppService>();
            _configManager = iocContainer.GetService<IConfigSettingsManager>();

            LocalizationWindow = iocContainer.GetService<LocalizationWindowViewModel>();
            PreferencesWindow = iocContainer.GetService<PreferencesWindowViewModel>();
            _registry = iocContainer.GetService<ITDUpdaterRegistry>();
            EnablePreferences = _configManager.AlterDBSettings;
        }

        public MainWindowViewModel()
            : this(Locator.Current)
        {
            // The chained constructor has already resolved the services before any job is created,
            // so the handlers can use them.
            _backgroundProcess = new BackgroundProcess(LoadState, 500, true);
            _checkinProcess = new BackgroundProcess(CheckIn, 3000, false);
            _settingsSyncProcess = new BackgroundProcess(CheckSettings, 30000, true);
        }

        private void LoadState(object sender, DoWorkEventArgs e)
        {
            // Each call returns a changed flag with the current list. The flags decide whether a
            // view model is rebuilt, so bound views are not replaced on every pass.
            var (registeredAppsChanged, registeredApps) = _appService.GetRegisteredApps();
            var (updatingAppsChanged, updatingApps) = _appService.GetUpdatingApps();

            // On the first pass the list is null, so it is built then even if no change is
            // reported.
            if (RegisteredAppsList is null || registeredAppsChanged)
            {
                RegisteredAppsList = new RegisteredAppListViewModel(registeredApps, updatingApps);
            }

            // Has the list of currently downloadings app updates changed?
            if ((UpdateAppsList is null) || updatingAppsChanged)
            {
                // A new list replaces the old one. AnyFailedUpdates is set first because the
                // running-message flag reads it: one update whose Progress.Error is true gives
                // false for the running message, two healthy updates give true, and no updates
                // give false.
                UpdateAppsList = new UpdatingAppsListViewModel(updatingApps);
                // Do any app have failed updates?
                AnyFailedUpdates = updatingApps.Any(u => u.Progress.Error);
                // Should update running message be show in registered apps list?
                ShouldShowUpdateRunningMessage = updatingApps.Any() && !AnyFailedUpdates;
                // Do other apps have to be reloaded after failed update?
                if (AnyFailedUpdates)
                {
                    // Rebuilt so each registered row takes its IsFaulted value from the new
                    // updates, even when registeredAppsChanged was false.
                    RegisteredAppsList = new RegisteredAppListViewModel(registeredApps, updatingApps);
                }
            }

        }

        /// <summary>
        /// Stores the current UTC time, formatted by DateTime.ToString with the current culture,
        /// under the user's profile folder path and the LastUserDaemonCheckIn setting name.
        /// </summary>
        private void CheckIn(object sender, DoWorkEventArgs e)
        {
            // Update App check-in timestamp
            var userFolder =
                Environment.GetFolderPath(
                    Environment.SpecialFolder.UserProfile);
            _registry.AddOrUpdateUserSetting(userFolder,
                SettingNames.LastUserDaemonCheckIn,
                DateTime.UtcNow.ToString());
        }

        /// <summary>
        /// Order matters here because the AutoCheck setter also forces AutoDownload to the same
        /// value. With Auto_Check true and Auto_Download false, the AutoCheck assignment sets
        /// AutoDownload to true, and the next assignment sets it back to false.
        /// </summary>
        private void CheckSettings(object sender, DoWorkEventArgs e)
        {

            // Apply Dynamically updated User Preferences to Preferences View Model
            ConfigSettingsManager.ClearCache();
            // The cache is cleared just before these reads so they see current settings. A false
            // value also hides an open preferences modal.
            EnablePreferences = _configManager.AlterDBSettings;
            PreferencesWindow.AutoCheck = _configManager.Auto_Check;
            PreferencesWindow.AutoDownload = _configManager.Auto_Download;
        }

        /// <summary>
        /// Hides both modals and leaves the About window as it is.
        /// </summary>
        public void ResetState()
        {
            IsLocalizationModalVisible = false;
            IsPreferencesModalVisible = false;
        }

        /// <summary>
        /// LoadState replaces this list as a whole; the setter is private, so only this class swaps
        /// it.
        /// </summary>
        public RegisteredAppListViewModel RegisteredAppsList
        {
            get => _registeredApps;
            private set => this.RaiseAndSetIfChanged(ref _registeredApps, value);
        }

        public UpdatingAppsListViewModel UpdateAppsList
        {
            get => _updatingApps;
            private set => this.RaiseAndSetIfChanged(ref _updatingApps, value);
        }

        public PreferencesWindowViewModel PreferencesWindow
        {
            get => _preferencesWindow;
            private set => this.RaiseAndSetIfChanged(ref _preferencesWindow, value);
        }

        public LocalizationWindowViewModel LocalizationWindow
        {
            get => _localizationWindow;
            private set => this.RaiseAndSetIfChanged(ref _localizationWindow, value);
        }

        public UpdateViewModel UpdateView
        {
            get => _updateView;
            set => this.RaiseAndSetIfChanged(ref _updateView, value);
        }

        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public bool ShouldShowUpdateRunningMessage
        {
            get => _showUpdating;
            set => this.RaiseAndSetIfChanged(ref _showUpdating, value);
        }

        public bool AnyFailedUpdates
        {
            get => _anyFailed;
            set => this.RaiseAndSetIfChanged(ref _anyFailed, value);
        }

        public bool UpdatesSelected
        {
            get => _updatesSelected;
            set => this.RaiseAndSetIfChanged(ref _updatesSelected, value);
        }

        public bool IsBlockingUpdateActive
        {
            get => _isBlockingUpdateActive;
            set
            {
                // A true value is accepted only while DisableAutoNavigation is false, and
                // accepting it sets that flag, so only the first true opens the updates tab. A
                // later true is ignored unless the service clears the flag, while false is always
                // stored. For example, true, then false, then true leaves the property false.
                if (
                        (value == true)
                        && (_appService.DisableAutoNavigation == false)
                    )
                {
                    // Check if before updating to avoid unnecessary messages
                    this.RaiseAndSetIfChanged(ref _isBlockingUpdateActive, value);

                    // UpdatesSelected propagates to LayoutView opening updates tab
                    // Should only open once
                    _appService.DisableAutoNavigation = value;
                    UpdatesSelected = value;

                }
                else if (value == false)
                {
                    this.RaiseAndSetIfChanged(ref _isBlockingUpdateActive, value);
                }
            }
        }

        public bool EnablePreferences
        {
            get => _enablePreferences;
            set
            {
                this.RaiseAndSetIfChanged(ref _enablePreferences, value);
                // Only a false value forces the modal closed; a true value leaves the modal as it
                // was.
                if (!value) IsPreferencesModalVisible = value;
            }
        }

        public bool IsPreferencesModalVisible
        {
            get => _isPreferencesModalVisible;
            set => this.RaiseAndSetIfChanged(ref _isPreferencesModalVisible, value);
        }

        public bool IsLocalizationModalVisible
        {
            get => _isLocalizationModalVisible;
            set => this.RaiseAndSetIfChanged(ref _isLocalizationModalVisible, value);
        }

        public string DisplayLanguage
        {
            get => _displayLanguage;
            set => this.RaiseAndSetIfChanged(ref _displayLanguage, value);
        }

        /// <summary>
        /// Runs on the window's Closing event and leaves Cancel unset, so the close goes ahead.
        /// Unsubscribing and dropping the reference makes the next OnAboutOpen create a new window
        /// instead of reusing the closed one.
        /// </summary>
        void OnAboutClose(object sender, CancelEventArgs e)
        {
            if (_aboutWindow is not null)
            {
                _aboutWindow.Hide();
                _aboutWindow.Closing -= OnAboutClose;
                _aboutWindow = null;
            }
        }

        public void OnAboutOpen()
        {
            if (_aboutWindow is null)
            {
                var v = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                var copyRightNotice = v.LegalCopyright;

                _aboutWindow = new AboutWindowView()
                {
                    DataContext = new AboutWindowViewModel(v.FileVersion, copyRightNotice),
                    Icon = new WindowIcon(_imageService.GetApplicationIconPath()),
                    WindowState = WindowState.Normal,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false,
                    Height = 240,
                    Width = 390
                };
                // The handler is attached once per window, because a window is created only when
                // the field is null.
                _aboutWindow.Closing += OnAboutClose;
            }
            // Shown modally with the application's main window as owner, which CenterOwner uses to
            // place it.
            _aboutWindow.ShowDialog(App.MainWindow);
            _aboutWindow.BringIntoView();
            _aboutWindow.Focus();
        }

        public void OnLocalizationPress()
        {
            IsLocalizationModalVisible = true;
        }

        public void OnPreferencesPress()
        {
            IsPreferencesModalVisible = true;
        }

        /// <summary>
        /// Static, so it uses no instance state and only forwards to App.CloseWindow.
        /// </summary>
        public static void OnCloseWindowPress()
        {
            App.CloseWindow();
        }

        /// <summary>
        /// The null-conditional calls cover a model built by the resolver constructor, which
        /// creates no jobs.
        /// </summary>
        public void Dispose()
        {
            _backgroundProcess?.Dispose();
            _checkinProcess?.Dispose();
            _settingsSyncProcess?.Dispose();
        }
    }
}
