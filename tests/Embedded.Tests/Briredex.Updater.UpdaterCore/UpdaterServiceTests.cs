/*
 * Drives the updater service end to end over its pipes. A client connects, sends a registration
 * and waits for RegisterAppComplete before the test reads the registry. One test registers apps
 * while a second copy of the registry code writes user settings to the same file, then checks that
 * both sides' rows survive. Another test starts with an empty self-updater settings file and
 * expects the default interval.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.UpdaterCore;
using Xunit;

namespace Embedded.Tests.UpdaterCore
{
	public class UpdaterServiceTests
	{
		[Fact]
		public async Task AnAppRegistersOverThePipeAndIsAnsweredPong()
		{
			await using var service = await UpdaterServiceUnderTest.StartAsync();
			using var helper = await PipeClient.ConnectAsync(service.HelperPipe);
			using var app = await PipeClient.ConnectAsync(service.AppPipe);

			var installation = Directory.CreateDirectory(Path.Combine(service.Folder, "demo")).FullName;
			await app.SendAsync(new RegisterApp
			{
				InstallationLocation = installation, ExecutablePath = Path.Combine(installation, "demo"),
				ProductId = "DemoApp", ProductName = "Demo App", ChannelId = "Release", PlatformId = "Linux", Version = "1.0.0"
			});
			await app.ReadAsync<RegisterAppComplete>();

			var registered = service.Registry.GetRegisteredInstallation(installation);
			Assert.Equal("1.0.0", registered.InstalledVersion.Version);
			Assert.Equal("DemoApp", registered.Product.ProductId);

			await app.SendAsync(new Ping());
			await app.ReadAsync<Pong>();
		}

		[Fact]
		public async Task AppsRegisteringWhileTheHelperWritesTheRegistryLoseNoRow()
		{
			await using var service = await UpdaterServiceUnderTest.StartAsync();
			var settings = await service.WhileTheHelperWritesAsync(async () =>
			{
				using var app = await PipeClient.ConnectAsync(service.AppPipe);
				for (var i = 0; i < 10; i++)
				{
					var installation = Directory.CreateDirectory(Path.Combine(service.Folder, "app" + i)).FullName;
					await app.SendAsync(new RegisterApp
					{
						InstallationLocation = installation, ExecutablePath = Path.Combine(installation, "app"),
						ProductId = "App" + i, ProductName = "App", ChannelId = "Release", PlatformId = "Linux", Version = "1.0.0"
					});
					// The 5-second timeout makes a registration stalled behind the helper's writes
					// fail quickly instead of after the default 30 seconds.
					await app.ReadAsync<RegisterAppComplete>(timeoutSeconds: 5);
				}
			});

			// Only the ten apps registered above have the product name App, so the count is
			// exactly 10 when no row was lost.
			Assert.Equal(10, service.Registry.GetRegisteredInstallations().Count(ri => ri.Product?.ProductName == "App"));
			// settings is how many user settings the helper added; every one must still be in the
			// file, so neither writer overwrote the other's rows.
			Assert.Equal(settings, service.Registry.GetAllUserSettings().Count());
		}

		[Fact]
		public async Task TheServiceStartsWithAnEmptySelfUpdaterFile()
		{
			await using var service = await UpdaterServiceUnderTest.StartAsync(selfUpdaterSettings: "");
			// 60 * 60 * 1000 is one hour in milliseconds, the interval expected when the settings
			// file is empty.
			Assert.Equal(60 * 60 * 1000, service.Service<UpdateAvailableService>().TryGetInterval());
		}
	}
}
