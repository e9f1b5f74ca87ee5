/*
 * Builds and runs the updater service's real host for tests. It invokes the service's non-public
 * static CreateHostBuilder through reflection, then uses in-memory configuration to point the data
 * folder, proxy settings file, both pipe paths and download URL into a fresh temp folder.
 * StartWithDemoAppAsync also packs two demo app versions, serves them from a local package server
 * on a free port, and extracts the older one as the installed copy. PipeClient connects to either
 * pipe, performs the fist-bump handshake, then sends and reads typed messages. DisposeAsync stops
 * the host within ten seconds and deletes the temp folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Briredex.NodeIpcSharp;
using Briredex.Updater.Common.AppSettings;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
using Briredex.Updater.Common.Models;
using Briredex.Updater.Common.UpdaterRegistry;
using Briredex.Updater.UpdaterCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Embedded.Tests.UpdaterCore
{
	/// <summary>
	/// The updater service's own host, as the plug-in builds it, with its data folder and pipes in a temporary folder.
	/// </summary>
	public sealed class UpdaterServiceUnderTest : IAsyncDisposable
	{
		/// <summary>
		/// Each instance gets its own temp folder, so the pipe paths and the data folder never
		/// collide between tests.
		/// </summary>
		public string Folder { get; } = Directory.CreateTempSubdirectory("updater-").FullName;
		public string AppPipe => Path.Combine(Folder, "app.pipe");
		public string HelperPipe => Path.Combine(Folder, "helper.pipe");
		public IHost Host { get; private set; }
		public ITDUpdaterRegistry Registry => Host.Services.GetRequiredService<ITDUpdaterRegistry>();
		/// <summary>
		/// Looks the type up as a registered service first. Hosted services not registered under
		/// their own type are then found by scanning IHostedService, and First throws if none
		/// matches.
		/// </summary>
		public T Service<T>() => (T)(Host.Services.GetService(typeof(T)) ?? Host.Services.GetServices<IHostedService>().First(s => s is T));
		public UpdateServer.PackageServer Server { get; private set; }
		public string Packages { get; private set; }
		public string DemoApp => Path.Combine(Folder, "demoapp");

		/// <summary>
		/// The stand-in update server on a free port serving DemoApp 1.0.0 and 1.1.0 (Release, Linux), then the service
		/// pointed at it, with DemoApp 1.0.0 installed in DemoApp.
		/// </summary>
		public static async Task<UpdaterServiceUnderTest> StartWithDemoAppAsync()
		{
			var folder = Directory.CreateTempSubdirectory("packages-").FullName;
			PackDemoApp(folder, "1.0.0", "data one");
			PackDemoApp(folder, "1.1.0", "data two");
			// Binding port 0 lets the OS pick a free loopback port; the listener is stopped at
			// once so the package server can bind that port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			var port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			var server = new UpdateServer.PackageServer(folder, port);
			var service = await StartAsync(server.BaseUrl);
			service.Server = server;
			service.Packages = folder;
			// Extracts the 1.0.0 package into DemoApp, so the installed copy is the older of the
			// two versions the server offers.
			ZipFile.ExtractToDirectory(Path.Combine(service.Packages, "Release", "demo-1.0.0.zip"), service.DemoApp);
			return service;
		}

		private static void PackDemoApp(string packages, string version, string data)
		{
			var app = Path.Combine(packages, "app-" + version);
			Directory.CreateDirectory(Path.Combine(app, "lib"));
			// The executable is a shell script that echoes its version, so the two packages differ
			// in content as well as in version.
			File.WriteAllText(Path.Combine(app, "demo"), "#!/bin/sh\necho demo " + version + "\n");
			File.WriteAllText(Path.Combine(app, "lib", "data.txt"), data);
			UpdateServer.PackageServer.Pack(app, "DemoApp", version, "Linux", Path.Combine(packages, "Release", "demo-" + version + ".zip"));
			// The unpacked folder is only needed to build the zip.
			Directory.Delete(app, true);
		}

		public RegisterApp DemoAppRegistration(string version = "1.0.0") => new RegisterApp
		{
			InstallationLocation = DemoApp, ExecutablePath = Path.Combine(DemoApp, "demo"), BaseServiceUri = Server?.BaseUrl,
			ProductId = "DemoApp", ProductName = "Demo App", ChannelId = "Release", PlatformId = "Linux", Version = version
		};

		/// <summary>
		/// The demo app connected and registered on the apps' pipe.
		/// </summary>
		public async Task<PipeClient> ConnectDemoAppAsync()
		{
			var app = await PipeClient.ConnectAsync(AppPipe);
			await app.SendAsync(DemoAppRegistration());
			await app.ReadAsync<RegisterAppComplete>();
			return app;
		}

		public static async Task<UpdaterServiceUnderTest> StartAsync(string updateServerUrl = "http://127.0.0.1:9/", string selfUpdaterSettings = null)
		{
			var service = new UpdaterServiceUnderTest();
			// A null selfUpdaterSettings writes no file. An empty string writes an empty
			// selfupdater.json into the data folder before the host starts.
			if (selfUpdaterSettings != null)
				File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(service.Folder, "data")).FullName, "selfupdater.json"), selfUpdaterSettings);
			// CreateHostBuilder is non-public, so it is found by reflection. GetMethod returns
			// null if the method is missing or public, and the Invoke below then throws
			// NullReferenceException.
			var createHostBuilder = typeof(UpdaterServiceBase).GetMethod("CreateHostBuilder", BindingFlags.NonPublic | BindingFlags.Static);
			var builder = (IHostBuilder)createHostBuilder.Invoke(null, new object[] { new string[0] });
			// This source is added after the service's own configuration sources, so these keys
			// override any values loaded from files.
			builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
			{
				["SharedDataPaths:BasePath"] = Path.Combine(service.Folder, "data"),
				["SharedDataPaths:ProxySettingsFile"] = Path.Combine(service.Folder, "proxysettings.json"),
				["NamedPipeConfig:AppServicePipe"] = service.AppPipe,
				["NamedPipeConfig:UpdateHelperPipe"] = service.HelperPipe,
				["DownloaderSettings:UpdateDownloadUrl"] = updateServerUrl,
			}));
			service.Host = builder.Build();
			await service.Host.StartAsync();
			return service;
		}

		/// <summary>
		/// Runs the service's work while the helper adds one user setting after another to the same registry file, through
		/// its own copy of the registry's code (so its own lock), as from the helper's process. Returns how many it added.
		/// </summary>
		public async Task<int> WhileTheHelperWritesAsync(Func<Task> serviceWork)
		{
			// A collectible load context loads a second copy of the registry assembly. Its types,
			// and any static lock they hold, are separate from the service's, as they would be in
			// another process.
			var helperCode = new AssemblyLoadContext("helper", isCollectible: true);
			var common = helperCode.LoadFromAssemblyPath(typeof(TDUpdaterJsonRegistry).Assembly.Location);
			// The second registry is pointed at the same file the service uses, through the path
			// taken from the service's FilePathHelper.
			var registry = Activator.CreateInstance(common.GetType(typeof(TDUpdaterJsonRegistry).FullName), Service<FilePathHelper>().ApplicationRegistry, null);
			var addUserSetting = registry.GetType().GetMethod(nameof(TDUpdaterJsonRegistry.AddUserSetting));
			// The enum value must come from the second copy's SettingNames type. The service's own
			// enum is a different type there, and Invoke would reject it.
			var locale = Enum.Parse(common.GetType(typeof(SettingNames).FullName), nameof(SettingNames.Locale));
			// The writer loop reads this captured flag. The finally sets it false even when the
			// service work throws, so the loop always ends.
			var working = true;
			var helperWrites = Task.Run(() =>
			{
				var added = 0;
				while (working)
					addUserSetting.Invoke(registry, new[] { "/home/user" + added++, locale, "en" });
				return added;
			});
			try { await serviceWork(); }
			finally { working = false; }
			var written = await helperWrites;
			// The load context is unloaded only after the writer loop has returned, so no call is
			// still running in the unloaded code.
			helperCode.Unload();
			return written;
		}

		public async ValueTask DisposeAsync()
		{
			// The stop is bounded by ten seconds. Cancellation is swallowed so that the host is
			// still disposed and the folders are still deleted.
			using (var stopping = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
				try { await Host.StopAsync(stopping.Token); } catch (OperationCanceledException) { }
			Host.Dispose();
			Server?.Dispose();
			// Deletion failures are ignored, so a file still held open cannot fail a test whose
			// assertions already passed.
			try { if (Packages != null) Directory.Delete(Packages, true); } catch { }
			try { Directory.Delete(Folder, true); } catch { }
		}
	}

	/// <summary>
	/// An app (or the helper) on one of the service's pipes: the handshake, then typed messages both ways.
	/// </summary>
	public sealed class PipeClient : IDisposable
	{
		private readonly NodeIpcPipeClientStream _stream;
		public string ClientId { get; private set; }
		public string UserIdentifier { get; }

		private PipeClient(NodeIpcPipeClientStream stream, string userIdentifier)
		{
			_stream = stream;
			UserIdentifier = userIdentifier;
		}

		public static async Task<PipeClient> ConnectAsync(string pipe, string userIdentifier = "/home/tester")
		{
			// The service re-creates its listening socket between clients: try again until one answers with a FistBump.
			for (var attempt = 0; ; attempt++)
			{
				// Up to 101 attempts with 100 ms between them, about ten seconds, before giving
				// up.
				if (attempt > 100) throw new TimeoutException("no service on " + pipe);
				await Task.Delay(attempt == 0 ? 0 : 100);
				// The socket file appears only once the service listens; until then an open
				// attempt is skipped.
				if (!File.Exists(pipe)) continue;
				var stream = new NodeIpcPipeClientStream(pipe);
				try { if (!stream.Open()) continue; } catch (IOException) { continue; }
				var client = new PipeClient(stream, userIdentifier);
				// The service speaks first. A different first message closes this socket and
				// retries. A read that gets nothing within 5 seconds throws TimeoutException out
				// of ConnectAsync instead of retrying.
				var fistBump = await client.ReadRawAsync(5);
				if (fistBump?.type != nameof(FistBump))
				{
					stream.Dispose();
					continue;
				}
				// The id from the fist bump is stamped on every later message by SendAsync.
				client.ClientId = fistBump.data.id;
				await client.SendAsync(new FistBumpResponse());
				await client.ReadAsync<FistBumpComplete>();
				return client;
			}
		}

		public Task SendAsync(IMessage message)
		{
			// ClientId is always overwritten, but a UserIdentifier already set on the message is
			// kept.
			message.ClientId = ClientId;
			message.UserIdentifier ??= UserIdentifier;
			return _stream.SendMessageAsync(message.IPCMessage);
		}

		private async Task<NodeIpcMessage> ReadRawAsync(int timeoutSeconds = 30)
		{
			var read = _stream.ReadMessageAsync();
			// The read is returned only if it completes within timeoutSeconds; otherwise
			// TimeoutException is thrown.
			if (await Task.WhenAny(read, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))) != read)
				throw new TimeoutException("no message from the service");
			return await read;
		}

		/// <summary>
		/// Reads until a message of type T arrives; the others are returned in skipped when asked for.
		/// </summary>
		public async Task<T> ReadAsync<T>(List<IMessage> skipped = null, int timeoutSeconds = 30) where T : IMessage
		{
			while (true)
			{
				var message = await ReadRawAsync(timeoutSeconds);
				if (message.type == typeof(T).Name)
					return (T)ClientResponseFactory.FactoryClientResponse(typeof(T), message);
				// A skipped message is rebuilt as its own type when the messages namespace has a
				// type of that name, and as plain IMessage otherwise.
				var type = typeof(IMessage).Assembly.GetType("Briredex.Updater.Common.IPC.UpdaterMessages." + message.type) ?? typeof(IMessage);
				skipped?.Add(ClientResponseFactory.FactoryClientResponse(type, message));
			}
		}

		public async Task<IMessage> ReadOneOfAsync(params Type[] types)
		{
			while (true)
			{
				var message = await ReadRawAsync();
				// Matching is by type name only. Messages that match none of the types are
				// dropped, and the first match is built and returned.
				var type = types.FirstOrDefault(t => t.Name == message.type);
				if (type != null)
					return ClientResponseFactory.FactoryClientResponse(type, message);
			}
		}

		public void Dispose() => _stream.Dispose();
	}
}
