/*
 * Runs the helper's services and view models, registered as the app registers them, against a
 * running updater service host. Each test builds an in-memory configuration that points the
 * helper's shared data path and helper pipe at that host, or at a pipe path nothing listens on. It
 * then registers everything into Splat's global locator and resolves services and view models from
 * it. The tests cover a repair sent from a main-window row, update progress driven through the
 * registered-app service and registry, and saving preferences and language. WaitFor polls for
 * values that appear asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.HelperCore.Extensions;
using Briredex.Updater.HelperCore.Models;
using Briredex.Updater.HelperCore.ServiceInterfaces;
using Briredex.Updater.HelperCore.Services;
using Briredex.Updater.HelperCore.ViewModels;
using Embedded.Tests.UpdaterCore;
using Microsoft.Extensions.Configuration;
using Splat;
using Xunit;

namespace Embedded.Tests.HelperCore
{
	/// <summary>
	/// The helper's services and view models registered as App registers them, beside the updater service's own host.
	/// All in one class: the registrations live in Splat's global locator.
	/// </summary>
	public class HelperJobsTests
	{
		/// <summary>
		/// The in-memory keys are added after the provider's sources, so they override any value
		/// those sources give for the same keys.
		/// </summary>
		private static IConfiguration Configuration(string dataFolder, string helperPipe) =>
			AppSettingsProvider.UseConfiguration(new ConfigurationBuilder())
				.AddInMemoryCollection(new Dictionary<string, string>
				{
					["SharedDataPaths:BasePath"] = dataFolder,
					["NamedPipeConfig:UpdateHelperPipe"] = helperPipe,
				}).Build();

		private static void RegisterAsApp(IConfiguration configuration)
		{
			// In Splat the latest registration of a type is what GetService returns, so each
			// test's call replaces what an earlier test in the process registered.
			Locator.CurrentMutable.RegisterServices(Locator.Current, configuration);
			Locator.CurrentMutable.RegisterViewModels();
		}

		/// <summary>
		/// Polls read up to 200 times, 100 ms apart (about 20 seconds), and returns its first
		/// non-null value; the class constraint lets null mean "not there yet". If nothing appears,
		/// it throws TimeoutException.
		/// </summary>
		private static async Task<T> WaitFor<T>(Func<T> read) where T : class
		{
			for (var wait = 0; wait < 200; wait++)
			{
				var value = read();
				if (value != null)
					return value;
				await Task.Delay(100);
			}
			throw new TimeoutException();
		}

		[Fact]
		public async Task TheWindowListsTheRegisteredAppAndItsRepairReachesTheService()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			// The connection is opened and closed at once; only its effect on the service is
			// needed.
			using (await service.ConnectDemoAppAsync()) { }
			// The helper's data path is placed inside the service's folder, so both sides work on
			// the same shared data.
			RegisterAsApp(Configuration(Path.Combine(service.Folder, "data"), service.HelperPipe));
			var ipcClient = Locator.Current.GetRequiredService<IPCClientService>();
			var replies = new List<IMessage>();
			// Handlers may run off the test's thread, so every access to replies, including the
			// read in WaitFor, takes the same lock.
			ipcClient.RegisterIpcMessageHandler<AppRepairRequestStarted>(m => { lock (replies) replies.Add(m); });
			ipcClient.RegisterIpcMessageHandler<AppRepairRequestFailed>(m => { lock (replies) replies.Add(m); });
			// The client's loop runs in the background. WaitForConnection blocks for up to 10000
			// ms and reports whether the pipe connected.
			_ = ipcClient.ExecuteAsync();
			Assert.True(ipcClient.WaitForConnection(10000));

			using var mainWindow = Locator.Current.GetRequiredService<MainWindowViewModel>();
			// RegisteredAppsList can still be null, or empty, right after construction, so the
			// first row is polled for.
			var row = await WaitFor(() => mainWindow.RegisteredAppsList?.Items.FirstOrDefault());
			Assert.Equal("Demo App", row.Title);
			Assert.Equal("1.0.0", row.Version);
			Assert.True(row.ShowManagementOptions);
			Assert.False(row.ShowRollbackOption);

			await row.StartAppRepair.Execute();
			// Whichever reply arrives first is taken, started or failed.
			var reply = await WaitFor(() => { lock (replies) return replies.FirstOrDefault(); });
			// nothing was downloaded for this installation yet, so the service refuses or starts the repair; either way it answers
			Assert.Equal(service.DemoApp, reply is AppRepairRequestFailed failed ? failed.InstallationLocation : ((AppRepairRequestStarted)reply).InstallationLocation);
			// Disconnects the client whose loop was left running in the background.
			ipcClient.Disconnect();
		}

		[Fact]
		public async Task AFailedUpdateIsKeptInTheRegistryAndShownWithItsRetry()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using (await service.ConnectDemoAppAsync()) { }
			// no helper pipe: the retry cannot be sent
			RegisterAsApp(Configuration(Path.Combine(service.Folder, "data"), Path.Combine(service.Folder, "none.pipe")));
			var apps = Locator.Current.GetRequiredService<IRegisteredAppService>();
			var registry = Locator.Current.GetRequiredService<ITDUpdaterRegistry>();
			// Reads the registered apps before any progress is added. AddAppProgress below accepts
			// the demo app's location and returns null for a folder the service never registered.
			apps.GetRegisteredApps();

			Assert.NotNull(apps.AddAppProgress(service.DemoApp, "/home/tester", "1.1.0", UpdateProgressStage.Downloading, false));
			Assert.Null(apps.AddAppProgress(Path.Combine(service.Folder, "unknown"), "/home/tester", "1.1.0", UpdateProgressStage.Downloading, false));
			apps.UpdateAppProgress(service.DemoApp, UpdateProgressStage.Installing, false, FailureReason.NoError, 50);
			// The first read after progress was added and updated reports changed as true, along
			// with the list whose stage progress is the 50 just given.
			var (changed, updating) = apps.GetUpdatingApps();
			Assert.True(changed);
			Assert.Equal(50, updating.Single().Progress.StageProgress);
			// An entry that is not failed becomes an ordinary row, not the failed-update row.
			Assert.IsNotType<FailedAppUpdateViewModel>(new UpdatingAppsListViewModel(updating).Items.Single());

			// Passing the failed flag with UpdateFailed marks the registry's ongoing update as
			// faulted. The list then builds a FailedAppUpdateViewModel whose FailureReason is the
			// enum name.
			apps.UpdateAppProgress(service.DemoApp, UpdateProgressStage.Installing, true, FailureReason.UpdateFailed, 100);
			Assert.True(registry.GetOngoingUpdates().Single().IsFaulted);
			var list = new UpdatingAppsListViewModel(apps.GetUpdatingApps().apps);
			var failed = Assert.IsType<FailedAppUpdateViewModel>(list.Items.Single());
			Assert.Equal("UpdateFailed", failed.FailureReason);
			// The registered-app row takes its faulted state from the updating list passed beside
			// it.
			Assert.True(new RegisteredAppListViewModel(apps.GetRegisteredApps().apps, apps.GetUpdatingApps().apps).Items.Single().IsFaulted);

			// the service is not reachable on this pipe: the retry is logged, the command does not fault
			await failed.OnRetryPress.Execute();

			// Removal clears both the registry's ongoing update and the service's own list.
			apps.RemoveAppUpdate(service.DemoApp);
			Assert.Empty(registry.GetOngoingUpdates());
			Assert.Empty(apps.GetUpdatingApps().apps);

			// an update that another helper recorded is reported as a change on the next poll
			registry.AddUpdate(service.DemoApp, null, "Demo App", "1.1.0");
			// found is true because the registry now holds an update that the service's last read
			// did not have.
			var (found, ongoing) = apps.GetUpdatingApps();
			Assert.True(found);
			Assert.Equal("1.1.0", ongoing.Single().Version);
		}

		[Fact]
		public void PreferencesAndLanguageAreSavedForTheServiceAndTheWindow()
		{
			// A fresh temporary folder serves as the shared data path and is deleted in finally.
			var folder = Directory.CreateTempSubdirectory("helper-").FullName;
			try
			{
				RegisterAsApp(Configuration(folder, Path.Combine(folder, "none.pipe")));
				var registry = Locator.Current.GetRequiredService<ITDUpdaterRegistry>();
				// Global settings are created in the registry before any view model reads them.
				registry.AddOrFetchAllGlobalSettings();
				var mainWindow = new MainWindowViewModel(Locator.Current);
				// Registered as a constant, so later lookups of MainWindowViewModel return this
				// instance.
				Locator.CurrentMutable.RegisterConstant(mainWindow);
				Localizer.Instance.InitializeLanguage();

				var preferences = mainWindow.PreferencesWindow;
				mainWindow.OnPreferencesPress();
				preferences.AutoDownload = true;
				preferences.AutoCheck = false;
				// Turning automatic checks off also clears and disables automatic download, even
				// though it was set to true just before.
				Assert.False(preferences.AutoDownload);
				Assert.False(preferences.EnableAutoDownload);
				preferences.SaveChanges();
				Assert.False(mainWindow.IsPreferencesModalVisible);
				// The settings manager the service side uses reads back the values SaveChanges
				// wrote.
				var settings = Locator.Current.GetRequiredService<Briredex.Updater.Common.ConfigSettings.IConfigSettingsManager>();
				Assert.False(settings.Auto_Check);
				Assert.False(settings.Auto_Download);

				var language = mainWindow.LocalizationWindow;
				mainWindow.OnLocalizationPress();
				language.Locale = "de";
				language.ConfirmSelection();
				Assert.False(mainWindow.IsLocalizationModalVisible);
				Assert.Equal("Speichern", Localizer.Instance["Button_Save"]);
				Assert.Equal("Deutsch", mainWindow.DisplayLanguage);
				var user = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				// The locale is stored in upper case under the current user's profile folder.
				Assert.Equal("DE", registry.GetUserSetting(user, SettingNames.Locale).SettingValue);

				language.Locale = "xx-yy";
				// An unknown locale falls back to EN at once, before it is confirmed.
				Assert.Equal("EN", language.Locale);
				language.ConfirmSelection();
				Assert.Equal("Save", Localizer.Instance["Button_Save"]);
				// A missing key comes back as the language prefix and the key, here
				// "en:NoSuchKey".
				Assert.Equal("en:NoSuchKey", Localizer.Instance["NoSuchKey"]);
			}
			finally
			{
				// The settings cache is static, so it is cleared to keep this folder's values from
				// reaching later tests.
				Briredex.Updater.Common.ConfigSettings.ConfigSettingsManager.ClearCache();
				// A failure to delete the temporary folder is ignored.
				try { Directory.Delete(folder, true); } catch { }
			}
		}
	}
}
