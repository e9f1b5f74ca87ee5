using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using PelteMex.AtlasCore.NetStandard.Platform;
using PelteMex.LWData;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Electron;
using PelteMex.Rubicon.Infrastructure;
using ZalreRia.HttpApiClient;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Settings as the engine reads and writes them through the user-settings provider over the front end's store;
	/// network settings written through the network settings updater's proxy into the store that the engine's HTTP
	/// API client is built from; and that client's requests, with the app's header builder, to a server of the job's
	/// own on 127.0.0.1, which answers with what reached it.
	/// </summary>
	public static class NetworkJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the user's saved dwell time is in the front end's store before the engine first reads it
			Settings["EyeGazeDwellTime"] = "750";
			var eyeTracking = await Call(await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory"), "eyeTrackingSettings");
			Console.WriteLine($"getDwellTime (read from the front end's store) -> {await Call(eyeTracking, "getDwellTime")}");
			await Call(eyeTracking, "setDwellTime", 900);
			Console.WriteLine($"setDwellTime 900 -> the front end's store holds {Settings["EyeGazeDwellTime"]}");
			// a setting the engine writes itself reaches its change tracker, which hands it to the sound manager
			var appMngr = Container.Resolve<AppMngr>();
			LWDataManager.Settings.SetInteger(BRITEZAPlatformIntegration.Service.CurrentOS + "SpeechVolume", 40);
			Console.WriteLine($"speech volume setting 40 -> sound manager's speech volume {appMngr.SoundManager.TTSVolume}, read back {LWDataManager.Settings.GetInteger(BRITEZAPlatformIntegration.Service.CurrentOS + "SpeechVolume")}");

			// a server on a free port of this machine: it answers with the request line and the service headers it got
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			using var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			_ = Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					var context = await listener.GetContextAsync();
					var headers = new[] { "Authorization", "sessionToken", "institutionKey" }.Where(h => context.Request.Headers[h] != null).Select(h => $"{h}: {context.Request.Headers[h]}");
					var body = System.Text.Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.RawUrl} [{string.Join(", ", headers)}]");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});

			// the front end's network settings, through the updater it creates by name
			var updater = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Infrastructure.NetworkSettingsUpdater");
			await Call(updater, "setApiConfig", $"http://127.0.0.1:{port}/api/", "v1");
			await Call(updater, "setTokens", "access-1", "refresh-1");
			// the engine's own HTTP API client and the store it is built from; the front end holds neither
			var store = Container.Resolve<RubiconNetworkSettingsStore>();
			var client = Container.Resolve<BritezaHttpApiClient>();
			async Task Get(string what, string endpoint)
			{
				var response = await client.GetAsync(new Uri(endpoint, UriKind.RelativeOrAbsolute), HttpCompletionOption.ResponseContentRead);
				Console.WriteLine($"{what}: GET {endpoint} -> {(int)response.StatusCode} \"{await response.Content.ReadAsStringAsync()}\"");
			}
			Console.WriteLine($"store -> base address {store.GetBaseAddress()}, API version {store.ApiVersion}, access token {store.AccessToken}");
			await Get("API client", "status");
			await Get("API client, another server's address", $"http://127.0.0.1:{port}/other/status");

			// signed in at an institution: its own server's address, and the session's headers
			await Call(updater, "setInstanceUrl", $"http://127.0.0.1:{port}/school/");
			await Call(updater, "setStudentLogin", Js(("userName", "sam"), ("institutionId", "school-7"), ("sessionId", "session-42"), ("loginSuccessful", true)));
			Console.WriteLine($"store -> base address {store.GetBaseAddress()}, student {store.StudentLogin?.UserName} session {store.StudentLogin?.SessionId}");
			await Get("API client, signed in", "status");

			// a proxy: the server takes the proxy's part too, and a proxied request names the whole address
			await Call(updater, "setProxyAddress", "127.0.0.1", port);
			await Call(updater, "setProxyCredentials", "proxy-user", "secret");
			Console.WriteLine($"store -> proxy {store.UseProxyAddress} {store.ProxyAddress}:{store.ProxyPort}, user {store.ProxyCredentials?.UserName}");
			await Get("API client, through the proxy", "status");
			await Call(updater, "setProxyAddress", "", null);
			await Call(updater, "setInstanceUrl", "not an address");
			Console.WriteLine($"store -> proxy {store.UseProxyAddress}, base address {store.GetBaseAddress()}");
			await Get("API client, proxy and institution cleared", "status");
			listener.Stop();
		}
	}
}
