/*
 * Serves localized UI strings from one shared instance through its string indexer.
 * InitializeLanguage reads the language from a per-user registry setting or detects it from the
 * OS. LoadLanguage then loads that language's JSON asset and raises indexer change events so bound
 * text refreshes. Until a language is loaded, lookups return placeholder text of the form
 * language:key.
 */
using Avalonia.Platform;
using MonoMac.Foundation;
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Briredex.Updater.Common;
using Briredex.Updater.HelperCore.ViewModels;

namespace Briredex.Updater.HelperCore.Services
{
    public class Localizer : INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings to an indexer listen for "Item" or "Item[]", so Invalidate raises both to
        /// refresh every localized binding.
        /// </summary>
        private const string IndexerName = "Item";
        private const string IndexerArrayName = "Item[]";
        /// <summary>
        /// Glossary comes from glossary.json and is loaded once for all languages. Its entries win
        /// over the language file for the same key, and its keys also serve as the known language
        /// codes.
        /// </summary>
        private Dictionary<string, string> Glossary;
        private Dictionary<string, string> Dictionary;

        private Localizer()
        {
        }

        private static Dictionary<string, string> LoadLanguageFile(IAssetLoader assets, string fileName)
        {
            var uri = new Uri($"avares://Briredex.Updater.HelperCore/Assets/i18n/{fileName}.json");
            if (assets.Exists(uri))
            {
                using var sr = new StreamReader(assets.Open(uri), Encoding.UTF8);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(sr.ReadToEnd());
            }
            else return null;
        }

        public static Localizer Instance { get; } = new Localizer();

        public string Language { get; private set; }

        public void InitializeLanguage()
        {
            IAssetLoader assets = Locator.Current.GetService<IAssetLoader>();
            Glossary ??= LoadLanguageFile(assets, "glossary");

            // installDir holds the user profile folder, which is the key the locale setting is
            // stored under.
            string installDir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Common.UpdaterRegistry.ITDUpdaterRegistry tdUpdaterRegistry = Locator.Current.GetService<Common.UpdaterRegistry.ITDUpdaterRegistry>();
            var setting = tdUpdaterRegistry.GetUserSetting(installDir, Common.Models.SettingNames.Locale);
            string culture = setting?.SettingValue;
            if (culture is null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // Example: preferred languages "fr-CA" and "en-US" become "fr" and "en". The
                    // first one that is a glossary key wins, and "en" is used when none match.
                    culture = NSLocale.PreferredLanguages
                        .Select(l => l.Split('-')[0].ToLower())
                        .Where(l => Glossary.ContainsKey(l))
                        .FirstOrDefault();
                    culture ??= "en";
                }
                else
                {
                    culture = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                }
                tdUpdaterRegistry.AddUserSetting(installDir, Common.Models.SettingNames.Locale, culture);
            }

            Instance.LoadLanguage(assets, culture);

            var vm = Locator.Current.GetService<LocalizationWindowViewModel>();
            vm.Locale = culture;
        }

        public void LoadLanguage(IAssetLoader assets, string language)
        {
            // This compares the raw argument with the normalized Language, so "en_US" requested
            // after "en-us" loads the file again. On the first call Language is null and the check
            // fails.
            if (language.Equals(Language, StringComparison.InvariantCultureIgnoreCase))
                return;

            Glossary ??= LoadLanguageFile(assets, "glossary");

            // Example: "pt_BR" becomes "pt-br", which names the asset pt-br.json.
            Language = language.ToLowerInvariant().Replace("_", "-");
            Dictionary = LoadLanguageFile(assets, Language);

            if (Dictionary is null)
            {
                // A language with no asset falls back to English, and Language ends up as "en".
                LoadLanguage(assets, "en");
                return;
            }

            Invalidate();
        }

        public string this[string key]
        {
            get
            {
                string result = $"{Language}:{key}";
                if (Dictionary != null && Dictionary.TryGetValue(key, out string value))
                {
                    // Stored text marks line breaks as a backslash followed by n; both branches
                    // turn these into real newlines.
                    result = value.Replace("\\n", "\n");
                }
                if (Glossary != null && Glossary.TryGetValue(key, out value))
                {
                    result = value.Replace("\\n", "\n");
                }

                // Each {word} placeholder is replaced by a lookup of that word through this same
                // indexer. For example, "Open {AppName}" takes AppName from the glossary or the
                // language file.
                result = Regex.Replace(result, "{(\\w+)}", m => this[m.Groups[1].Value]);

                return result;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerArrayName));

            var mainWindowViewModel = Locator.Current.GetService<MainWindowViewModel>();
            if (mainWindowViewModel is not null)
                mainWindowViewModel.DisplayLanguage = Glossary[Language];
        }
    }
}
