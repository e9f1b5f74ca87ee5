/*
 * Drives the updater service's jobs end to end. Each test starts a service host with a demo app at
 * 1.0.0 and a package server offering 1.1.0, then connects over the app and helper pipes, sends
 * request messages and reads typed replies. Results are checked through the installed lib/data.txt
 * and the registry's recorded versions. Some tests resolve service classes from the host and call
 * them directly. Requests that are resent until they are accepted cover the short time a finished
 * operation is still held.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Briredex.Updater.Common.ConfigSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.UpdaterCore;
using Xunit;

namespace Embedded.Tests.UpdaterCore
{
	/// <summary>
	/// The update jobs as an app and the helper start them over the service's pipes, against the stand-in update server.
	/// </summary>
	public class UpdateJobsTests
	{
		/// <summary>
		/// Reads the installed data file: "data one" for 1.0.0 and "data two" for 1.1.0, as the
		/// asserts show.
		/// </summary>
		private static string Data(UpdaterServiceUnderTest service) => File.ReadAllText(Path.Combine(service.DemoApp, "lib", "data.txt"));

		/// <summary>
		/// Installs the newest version the way an app asks for it: the app exits when told to, the helper follows the progress.
		/// </summary>
		private static async Task<InstallationProgress> InstallLatestAsync(UpdaterServiceUnderTest service, PipeClient helper)
		{
			// The app's connection is closed after it is told to exit, as an exiting app would;
			// the progress is then read on the helper pipe.
			using (var app = await service.ConnectDemoAppAsync())
			{
				await app.SendAsync(new RequestInstallLatestVersion { InstallationLocation = service.DemoApp });
				await app.ReadAsync<RequestAppExit>();
			}
			// Each progress read waits up to 60 seconds; the loop returns the first message marked
			// Complete, whether or not it carries an error.
			while (true)
			{
				var progress = await helper.ReadAsync<InstallationProgress>(timeoutSeconds: 60);
				if (progress.Complete)
					return progress;
			}
		}

		[Fact]
		public async Task AnAppChecksDownloadsAndInstallsTheNewerVersionThenTheHelperRollsItBack()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);
			using (var app = await service.ConnectDemoAppAsync())
			{
				await app.SendAsync(new RequestUpdateAvailable { InstallationLocation = service.DemoApp });
				Assert.Equal("1.1.0", (await app.ReadAsync<UpdateAvailable>()).Version);

				await app.SendAsync(new RequestUpdateDownload { InstallationLocation = service.DemoApp });
				var progress = new List<IMessage>();
				// Given a list, ReadAsync collects the messages read before UpdateReadyToInstall,
				// here the download's progress from Start to Finish.
				Assert.Equal("1.1.0", (await app.ReadAsync<UpdateReadyToInstall>(progress)).Version);
				var stages = progress.OfType<DownloadProgress>().Select(p => p.ProcessStage).ToList();
				Assert.Equal(DownloadStage.Start.ToString(), stages.First());
				Assert.Equal(DownloadStage.Finish.ToString(), stages.Last());
				Assert.True(progress.OfType<DownloadProgress>().Last().Success);

				// Asking again after the download answers UpdateReadyToInstall once more.
				await app.SendAsync(new RequestUpdateReadyToInstall { InstallationLocation = service.DemoApp });
				await app.ReadAsync<UpdateReadyToInstall>();
			}

			Assert.False((await InstallLatestAsync(service, helper)).Error);
			Assert.Equal("data two", Data(service));
			Assert.Equal("1.1.0", service.Registry.GetRegisteredInstallation(service.DemoApp).InstalledVersion.Version);

			// the install's operation is released just after its last message: ask again while it still is in progress
			do await helper.SendAsync(new RequestAppRollback { InstallationLocation = service.DemoApp, IsInstalledVersion = true });
			while (await helper.ReadOneOfAsync(typeof(RollbackStarted), typeof(RollbackRequestFailed)) is RollbackRequestFailed);
			Assert.True((await helper.ReadAsync<RollbackFinished>(timeoutSeconds: 60)).Success);
			Assert.Equal("data one", Data(service));
			Assert.Equal("1.0.0", service.Registry.GetRegisteredInstallation(service.DemoApp).InstalledVersion.Version);
		}

		[Fact]
		public async Task TheHelpersRetryOfAVersionIsRefusedWhileAnInstallRuns()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);
			using (var app = await service.ConnectDemoAppAsync())
			{
				await app.SendAsync(new RequestInstallLatestVersion { InstallationLocation = service.DemoApp });
				await app.ReadAsync<RequestAppExit>();
			}
			await helper.ReadAsync<InstallationStarted>();

			// A request for 1.1.0 while the app's own install runs is refused with InProgress.
			await helper.SendAsync(new RequestInstallation { InstallationLocation = service.DemoApp, Version = "1.1.0", ChannelId = "Release", PlatformId = "Linux" });
			Assert.Equal(InstallationRequestFailure.InProgress.ToString(), (await helper.ReadAsync<InstallationRequestFailed>()).ErrorMessage);
			InstallationProgress progress;
			// The running install still completes without error.
			do progress = await helper.ReadAsync<InstallationProgress>(timeoutSeconds: 60); while (!progress.Complete);
			Assert.False(progress.Error);
			Assert.Equal("data two", Data(service));
		}

		[Fact]
		public async Task APackageWhoseManifestDoesNotMatchItsFilesIsRolledBack()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			// Swaps lib/data.txt in the served 1.1.0 package for other content, so the package's
			// files no longer match its manifest.
			using (var zip = ZipFile.Open(Path.Combine(service.Packages, "Release", "demo-1.1.0.zip"), ZipArchiveMode.Update))
			{
				zip.GetEntry("lib/data.txt").Delete();
				using var writer = new StreamWriter(zip.CreateEntry("lib/data.txt").Open());
				writer.Write("tampered");
			}
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);

			// The install ends with an error, and both the files and the registry stay at 1.0.0.
			Assert.True((await InstallLatestAsync(service, helper)).Error);
			Assert.Equal("data one", Data(service));
			Assert.Equal("1.0.0", service.Registry.GetRegisteredInstallation(service.DemoApp).InstalledVersion.Version);
		}

		[Fact]
		public async Task ADownloadWhoseChecksumDoesNotMatchFails()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using var app = await service.ConnectDemoAppAsync();
			var installation = service.Registry.GetRegisteredInstallation(service.DemoApp);
			var downloads = service.Service<DownloadHelperService>();
			var latest = await downloads.GetLatestDownloadUpdateInfo(installation);
			// A wrong hash is put on the update info, so the downloaded file cannot match it.
			latest.Md5Hash = "AAAAAAAAAAAAAAAAAAAAAA==";

			Assert.Equal(DownloadResponse.ErrorDownloading, await downloads.DownloadUpdate(installation, latest, true, true));
			DownloadProgress finish;
			// The app still receives download progress; the final Complete message reports
			// failure, and no update is recorded as available.
			do finish = await app.ReadAsync<DownloadProgress>(); while (!finish.Complete);
			Assert.False(finish.Success);
			Assert.Null(service.Registry.GetLatestAvailableUpdate(installation));
		}

		[Fact]
		public async Task TheHelperRepairsAChangedFileAndUnknownAppsAreRefused()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using (var app = await service.ConnectDemoAppAsync())
			{
				// Requests for a location the service never registered: the install is refused,
				// and the update check answers NoUpdateAvailable.
				await app.SendAsync(new RequestInstallLatestVersion { InstallationLocation = Path.Combine(service.Folder, "unknown") });
				await app.ReadAsync<InstallationRequestFailed>();
				await app.SendAsync(new RequestUpdateAvailable { InstallationLocation = Path.Combine(service.Folder, "unknown") });
				await app.ReadAsync<NoUpdateAvailable>();
			}
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);
			await helper.SendAsync(new RequestAppRepair { InstallationLocation = Path.Combine(service.Folder, "unknown") });
			Assert.Equal(AppRepairRequestFailure.InValidInstallation.ToString(), (await helper.ReadAsync<AppRepairRequestFailed>()).ErrorMessage);

			// a repair reinstalls from the package the updater downloaded, so the version it installed
			Assert.False((await InstallLatestAsync(service, helper)).Error);
			// A changed file is put back by the repair, which reinstalls the 1.1.0 package and
			// restores "data two".
			File.WriteAllText(Path.Combine(service.DemoApp, "lib", "data.txt"), "changed");
			// the install's operation is released just after its last message: ask again while it still is in progress
			AppRepairProgress repaired;
			do await helper.SendAsync(new RequestAppRepair { InstallationLocation = service.DemoApp, Version = "1.1.0" });
			while (await helper.ReadOneOfAsync(typeof(AppRepairRequestStarted), typeof(AppRepairRequestFailed)) is AppRepairRequestFailed);
			do repaired = await helper.ReadAsync<AppRepairProgress>(timeoutSeconds: 60); while (!repaired.Complete);
			Assert.False(repaired.Error);
			Assert.Equal("data two", Data(service));
		}

		[Fact]
		public async Task TheAutomaticCheckDownloadsUpdatesAndCleanupDropsARemovedInstallation()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using (await service.ConnectDemoAppAsync()) { }
			var installation = service.Registry.GetRegisteredInstallation(service.DemoApp);

			// Runs one automatic pass directly, which downloads 1.1.0 and records it as the latest
			// available update.
			await service.Service<UpdateAvailableService>().ExecuteAutomaticUpdater();

			var downloaded = service.Registry.GetLatestAvailableUpdate(installation);
			Assert.Equal("1.1.0", downloaded.Version);
			Assert.True(File.Exists(downloaded.DownloadLocation));

			Directory.Delete(service.DemoApp, true);
			// After the installation folder is deleted, the test waits up to about 5 seconds (50 ×
			// 100 ms) for the service to drop the registration. The downloaded package file goes
			// with it.
			for (var wait = 0; wait < 50 && service.Registry.GetRegisteredInstallation(service.DemoApp) != null; wait++)
				await Task.Delay(100);
			Assert.Null(service.Registry.GetRegisteredInstallation(service.DemoApp));
			Assert.False(File.Exists(downloaded.DownloadLocation));
		}

		[Fact]
		public async Task TheAutomaticCheckLooksUpAnInstallationWithoutAServiceAddressAtTheConfiguredDownloadUrl()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using (var app = await PipeClient.ConnectAsync(service.AppPipe))
			{
				var registration = service.DemoAppRegistration();
				// With an empty service address, the automatic pass still finds 1.1.0, per the
				// test's name at the configured download URL.
				registration.BaseServiceUri = "";
				await app.SendAsync(registration);
				await app.ReadAsync<RegisterAppComplete>();
			}

			await service.Service<UpdateAvailableService>().ExecuteAutomaticUpdater();

			var installation = service.Registry.GetRegisteredInstallation(service.DemoApp);
			Assert.Equal("1.1.0", service.Registry.GetLatestAvailableUpdate(installation).Version);
		}

		[Fact]
		public async Task PreferencesTheHelperWritesAreTheOnesTheServiceReads()
		{
			await using var service = await UpdaterServiceUnderTest.StartAsync();
			service.Registry.AddOrFetchAllGlobalSettings();
			// Settings are written to the registry as the helper writes them. The cache is cleared
			// so the manager reads the registry rather than cached values.
			service.Registry.UpdateGlobalSettings(SettingNames.UpdaterBackGroundScan, false);
			service.Registry.UpdateGlobalSettings(SettingNames.AutomaticDownloadEnabled, false);
			ConfigSettingsManager.ClearCache();

			var settings = service.Service<ConfigSettingsManager>();
			Assert.False(settings.Auto_Check);
			Assert.False(settings.Auto_Download);
			// Cleared again so later tests do not see these values.
			ConfigSettingsManager.ClearCache();
		}

		[Fact]
		public async Task TheServiceAsksTheHelperForTheSystemProxyWhenTheServerCannotBeReached()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);
			using var app = await PipeClient.ConnectAsync(service.AppPipe);
			var registration = service.DemoAppRegistration();
			// Port 9 on the local host is given as the service address so the server cannot be
			// reached. The service then asks the helper for a proxy for the package server's base
			// address, and an empty answer ends in NoUpdateAvailable.
			registration.BaseServiceUri = "http://127.0.0.1:9/";
			await app.SendAsync(registration);
			await app.ReadAsync<RegisterAppComplete>();

			await app.SendAsync(new RequestUpdateAvailable { InstallationLocation = service.DemoApp });
			Assert.Equal(service.Server.BaseUrl, (await helper.ReadAsync<RequestSystemProxy>()).Uri);
			await helper.SendAsync(new SystemProxyResponse { ProxyUri = "" });
			await app.ReadAsync<NoUpdateAvailable>();
		}

		[Fact]
		public async Task AnInstallationsProductIsFoundWhileTheHelperWritesTheRegistry()
		{
			await using var service = await UpdaterServiceUnderTest.StartWithDemoAppAsync();
			using (await service.ConnectDemoAppAsync()) { }
			var installation = service.Registry.GetRegisteredInstallation(service.DemoApp);
			var downloads = service.Service<DownloadHelperService>();

			// the lookup that installs, repairs and rollbacks start with, while the helper records the update
			await service.WhileTheHelperWritesAsync(async () =>
			{
				for (var i = 0; i < 20; i++)
					Assert.Equal("1.1.0", (await downloads.GetDownloadUpdateInfo(installation, "1.1.0"))?.Version);
			});
		}
	}
}
