using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Briredex.NodeIpcSharp;
using Briredex.Updater.Common.IPC;
using Briredex.Updater.Common.IPC.UpdaterMessages;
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
		public string Folder { get; } = Directory.CreateTempSubdirectory("updater-").FullName;
		public string AppPipe => Path.Combine(Folder, "app.pipe");
		public string HelperPipe => Path.Combine(Folder, "helper.pipe");
		public IHost Host { get; private set; }
		public ITDUpdaterRegistry Registry => Host.Services.GetRequiredService<ITDUpdaterRegistry>();

		public static async Task<UpdaterServiceUnderTest> StartAsync(string updateServerUrl = "http://127.0.0.1:9/")
		{
			var service = new UpdaterServiceUnderTest();
			var createHostBuilder = typeof(UpdaterServiceBase).GetMethod("CreateHostBuilder", BindingFlags.NonPublic | BindingFlags.Static);
			var builder = (IHostBuilder)createHostBuilder.Invoke(null, new object[] { new string[0] });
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

		public async ValueTask DisposeAsync()
		{
			using (var stopping = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
				try { await Host.StopAsync(stopping.Token); } catch (OperationCanceledException) { }
			Host.Dispose();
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
			for (var attempt = 0; !File.Exists(pipe); attempt++)
			{
				if (attempt > 100) throw new TimeoutException("no pipe at " + pipe);
				await Task.Delay(100);
			}
			var stream = new NodeIpcPipeClientStream(pipe);
			if (!stream.Open()) throw new IOException("cannot open " + pipe);
			var client = new PipeClient(stream, userIdentifier);
			var fistBump = await client.ReadRawAsync();
			Assert.Equal(nameof(FistBump), fistBump.type);
			client.ClientId = fistBump.data.id;
			await client.SendAsync(new FistBumpResponse());
			await client.ReadAsync<FistBumpComplete>();
			return client;
		}

		public Task SendAsync(IMessage message)
		{
			message.ClientId = ClientId;
			message.UserIdentifier ??= UserIdentifier;
			return _stream.SendMessageAsync(message.IPCMessage);
		}

		private async Task<NodeIpcMessage> ReadRawAsync(int timeoutSeconds = 30)
		{
			var read = _stream.ReadMessageAsync();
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
				var type = typeof(IMessage).Assembly.GetType("Briredex.Updater.Common.IPC.UpdaterMessages." + message.type) ?? typeof(IMessage);
				skipped?.Add(ClientResponseFactory.FactoryClientResponse(type, message));
			}
		}

		public void Dispose() => _stream.Dispose();
	}
}
