/*
 * Holds the auto-check and auto-download choices for the preferences modal, seeded from
 * IConfigSettingsManager and written back to the updater registry as global settings. The
 * AutoCheck setter drives the other two flags: turning checking on enables and checks
 * auto-download, and turning it off disables and clears it. SaveChanges stores both values, clears
 * the configuration cache and hides the modal through the main window view model.
 */
using System.Runtime.InteropServices;
using ReactiveUI;
using Splat;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class PreferencesWindowViewModel : ViewModelBase
    {
        private readonly ITDUpdaterRegistry _registry;
        private bool _autoCheck;
        private bool _autoDownload;
        private bool _enableAutoDownload;

        public PreferencesWindowViewModel(IReadonlyDependencyResolver iocContainer)
        {
            _registry = iocContainer.GetService<ITDUpdaterRegistry>();
            IConfigSettingsManager configSettingsManager = iocContainer.GetService<IConfigSettingsManager>();
            // AutoCheck is assigned first because its setter overwrites AutoDownload; the stored
            // Auto_Download value then takes effect.
            AutoCheck = configSettingsManager.Auto_Check;
            AutoDownload = configSettingsManager.Auto_Download;
        }

        public PreferencesWindowViewModel()
            : this(Locator.Current)
        {

        }

        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public bool AutoCheck
        {
            get => _autoCheck;
            set
            {
                this.RaiseAndSetIfChanged(ref _autoCheck, value);
                EnableAutoDownload = value;
                AutoDownload = value;

            }
        }

        public bool EnableAutoDownload
        {
            get => _enableAutoDownload;
            set => this.RaiseAndSetIfChanged(ref _enableAutoDownload, value);
        }

        public bool AutoDownload
        {
            get => _autoDownload;
            set => this.RaiseAndSetIfChanged(ref _autoDownload, value);
        }


        /// <summary>
        /// Looks up MainWindowViewModel in Locator.Current, so the flag changes on whichever
        /// instance is registered there.
        /// </summary>
        public static void CloseModal()
        {
            var mw = Locator.Current.GetService<MainWindowViewModel>();
            mw.IsPreferencesModalVisible = false;
        }

        public void SaveChanges()
        {
            // Both values are written as global settings, not per-user ones.
            _registry.UpdateGlobalSettings(SettingNames.UpdaterBackGroundScan, this.AutoCheck);
            _registry.UpdateGlobalSettings(SettingNames.AutomaticDownloadEnabled, this.AutoDownload);
            // Refresh config cache for daemon
            ConfigSettingsManager.ClearCache();
            CloseModal();
        }
    }
}
