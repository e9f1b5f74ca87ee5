/*
 * Lets the user pick a display language. The bound Locale string is turned into the Locale enum.
 * Confirming then does three things in order: it loads that language through the shared Localizer,
 * stores it as the user's Language setting keyed by the profile folder, and hides the modal on the
 * main window view model.
 */
using Briredex.Updater.HelperCore.Models;
using Splat;
using Briredex.Updater.HelperCore.Services;
using Avalonia.Platform;
using ReactiveUI;

namespace Briredex.Updater.HelperCore.ViewModels
{
    public class LocalizationWindowViewModel : ViewModelBase
    {
        public LocalizationWindowViewModel() { }

        private Locale _locale;

        public string Locale
        {
            get => _locale.ToString();
            set
            {
                // Dashes become underscores and letters are upper-cased, so "en-us" is tried as
                // "EN_US". Text that matches no enum name falls back to EN.
                if (System.Enum.TryParse(
                    value.Replace("-", "_").ToUpper(),
                    out Locale result))
                {
                    this.RaiseAndSetIfChanged(ref _locale, result);
                }
                else
                {
                    this.RaiseAndSetIfChanged(ref _locale, HelperCore.Models.Locale.EN);
                }
            }
        }

        public static void CloseModal()
        {
            var mainWindow = Locator.Current.GetService<MainWindowViewModel>();
            mainWindow.IsLocalizationModalVisible = false;
        }

        public void ConfirmSelection()
        {
            IAssetLoader assets = Locator.Current.GetService<IAssetLoader>();

            Localizer.Instance.LoadLanguage(assets, Locale);

            // Save user selection
            var userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            var registry = Locator.Current.GetService<Common.UpdaterRegistry.ITDUpdaterRegistry>();
            registry.UpdateUserSetting(userPath, Common.Models.SettingNames.Language, Locale);

            CloseModal();
        }
    }
}
