/*
 * Starts the engine once through the example host and drives it as the JS side does. Objects are
 * created by assembly and type name, and their members are reached through invokeGet, invokeSet,
 * invokeAddEvent and plain calls on the returned proxy dictionaries. Service and board-conversion
 * jobs run against the engine while the console is captured, and their output is checked. The
 * start changes process-wide registries, factories and the console, so this collection has
 * parallelization off and the assembly's collection orderer runs it last. All tests share one
 * start task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Electron;
using PelteMex.Rubicon.Electron.Services;
using PelteMex.Rubicon.Rubicon;
using RubiconHost;
using RubiconHost.Jobs;
using Xunit;
using Xunit.Abstractions;
using static RubiconHost.Host;

[assembly: TestCollectionOrderer("Embedded.Tests.Electron.EngineStartRunsLast", "Embedded.Tests")]

namespace Embedded.Tests.Electron
{
	// The engine's start sets process-wide registries, factories and the console for good, as it does once in
	// the front end's process, so these run apart from the other tests, and after them
	[CollectionDefinition(nameof(RubiconObjectTests), DisableParallelization = true)]
	public class RubiconObjectCollection { }

	/// <summary>
	/// OrderBy on a boolean key puts false before true, and OrderBy is stable, so every other
	/// collection keeps its order and this one moves to the end.
	/// </summary>
	public class EngineStartRunsLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
			testCollections.OrderBy(c => c.DisplayName == nameof(RubiconObjectTests));
	}

	/// <summary>Drives the engine as the example host does: dictionaries for JS objects, delegates for JS functions.</summary>
	[Collection(nameof(RubiconObjectTests))]
	public class RubiconObjectTests
	{
		// RubiconObject's state is per process, so every test shares the host's one start, with every service
		// registered; the renderers and keyboard that other tests put in the process-wide registries make way for the engine's own
		private static readonly Lazy<Task<RubiconObject>> Started = new(() =>
		{
			((IDictionary)typeof(AtomRendererFactory).GetField("Renderers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			// The start registers its own on-screen keyboard controller in this factory, checked
			// in the last test.
			global::PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance = null;
			// The start runs on the first Started.Value. Every later test awaits the same task, so
			// a failed start fails all of them.
			return Host.StartAsync();
		});

		/// <summary>
		/// The request names the type and passes two constructor parameters, a box (x 10, y 20,
		/// width 200, height 50) and an array of flag names; sync must be present, as the error
		/// test shows.
		/// </summary>
		private static IDictionary<string, object> CreateItemParameters(string typeName) => Js(("assemblyName", "PelteMex.Rubicon"), ("typeName", typeName),
			("parameters", new object[] { Js(("x", 10), ("y", 20), ("width", 200), ("height", 50)), new object[] { "IsSelectable", "IsTarget" } }),
			("sync", true), ("contextName", null));

		[Fact]
		public async Task HostCreatesAnEngineObjectAndDrivesItThroughTheProxy()
		{
			var rubicon = await Started.Value;

			var item = await rubicon.CreateObject(CreateItemParameters("PelteMex.Rubicon.Input.VirtualScreenModelItem"));
			// The created object comes back as a dictionary listing its camel-cased property names
			// under "properties".
			Assert.Contains("highlightColor", (IEnumerable<string>)((IDictionary<string, object>)item)["properties"]);
			// Flags travel as an array of names in both directions.
			Assert.Equal(new object[] { "IsSelectable", "IsTarget" }, (IEnumerable<object>)await Invoke(item, "invokeGet", Js(("propertyName", "flags"))));
			// The box's right edge is x + width = 10 + 200 = 210.
			Assert.Equal(210, ((IDictionary<string, object>)await Invoke(item, "invokeGet", Js(("propertyName", "boundingBox"))))["right"]);

			var raised = new List<object[]>();
			// The handler gets the event's arguments as an object array. The returned token
			// identifies this handler for invokeRemoveEvent.
			var token = await Invoke(item, "invokeAddEvent", Js(("eventName", "Highlight"), ("handler", Fn(a => { raised.Add((object[])a); return null; }))));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlightColor"), ("value", "#ff8000")));
			// A colour set without alpha reads back upper-cased, with full alpha appended:
			// "#ff8000" becomes "#FF8000FF".
			Assert.Equal("#FF8000FF", await Invoke(item, "invokeGet", Js(("propertyName", "highlightColor"))));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", true)));
			await Invoke(item, "invokeRemoveEvent", Js(("eventToken", token)));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", false)));

			// Only setting highlighted to true raised the event. The handler was removed before
			// the reset to false, so exactly one argument set was recorded.
			Assert.Equal(new object[] { true, "#FF8000FF", "None", false }, Assert.Single(raised));
		}

		[Fact]
		public async Task ObjectsFromTheContainerHandOutProxiesAndTakeEnumsColoursAndDates()
		{
			var rubicon = await Started.Value;
			// Calling the factory object's "factory" member yields the input manager, itself a
			// proxy.
			var inputManager = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			var eyeTracking = await Call(inputManager, "eyeTrackingSettings");
			var carried = new List<object>();
			// The handler is async and calls back into the settings proxy that the event passes as
			// its first argument.
			await Invoke(eyeTracking, "invokeAddEvent", Js(("eventName", "SettingsChanged"), ("handler", (Func<object, Task<object>>)(async a =>
			{
				carried.Add(await Call(((object[])a)[0], "getActivationMethod"));
				return null;
			}))));

			// The enum value is sent as its name.
			await Call(eyeTracking, "setActivationMethod", "SwitchOrDwell");
			await Call(eyeTracking, "setFeedbackColor", "#3366ccff");

			Assert.Equal("SwitchOrDwell", await Call(eyeTracking, "getActivationMethod"));
			// The feedback colour reads back in the lower-case form it was set with.
			Assert.Equal("#3366ccff", await Call(eyeTracking, "getFeedbackColor"));
			// the event hands the settings object back as a proxy
			Assert.Equal("SwitchOrDwell", carried.First());
			// dates both ways
			var activities = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(activities, "loadActivity", NewActivity("dates").GetFileName(), "Design", true);
			var properties = (IDictionary<string, object>)await Call(activities, "loadProperties");
			// A DateTime goes in through the properties dictionary; after save and reload it comes
			// back equal.
			properties["createdAt"] = new DateTime(2024, 5, 1, 10, 30, 0);
			await Call(activities, "saveProperties", properties);
			Assert.Equal(new DateTime(2024, 5, 1, 10, 30, 0), ((IDictionary<string, object>)await Call(activities, "loadProperties"))["createdAt"]);
			// an async method, with a nested object from the host
			Assert.Equal(false, await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.TTS.TextToSpeechInterface"), "removeVoice", Js(("voiceKey", "no such voice"))));
		}

		[Fact]
		public async Task EveryServiceReachesItsHostCallbackAndBack()
		{
			var rubicon = await Started.Value;
			var output = new StringWriter();
			var console = Console.Out;
			// The job reports through the console, so output is redirected into a StringWriter.
			// The finally puts the original writer back even if the job throws.
			Console.SetOut(output);
			try
			{
				await ServicesJob.RunAsync(rubicon);
			}
			finally
			{
				Console.SetOut(console);
			}
			var lines = output.ToString();
			// Each fragment must occur somewhere in the captured text; their order is not checked.
			foreach (var answer in new[] { "message box -> Yes", "engine: Copy runs", "setting Volume -> True 80", "UserDocumentsPath/chosen.txt", "symbol query -> Yes",
				"HTTP -> 200 \"hello from /status\"", "host: audio request {requestType: \"Play\"", "44 bytes back", "PDF -> 15 bytes", "host: print \"board\" Landscape, Fit", "perf event <perf event=\"BoardOpened\"/>",
				"speech End", "-> [\"drive\", \"drink\"]", "translation of Cancel -> Annuler", "bytes of PNG" })
			{
				Assert.Contains(answer, lines);
			}
		}

		[Fact]
		public async Task ALinkButtonPressedInAConvertedBoardOpensItsPage()
		{
			var rubicon = await Started.Value;
			var output = new StringWriter();
			var console = Console.Out;
			Console.SetOut(output);
			try
			{
				// The conversion job's report is captured the same way, for the page-change line
				// asserted below.
				await ConvertJob.RunAsync(rubicon);
			}
			finally
			{
				Console.SetOut(console);
			}
			// the release on the page reaches the on-screen keyboard controller that the start hands the atoms
			Assert.Contains("-> 1 page change, hasPreviousPage True, the page shown has buttons \"GoBackPage()\"", output.ToString());
		}

		[Fact]
		public async Task TheEngineClientsRequestsFollowTheNetworkSettingsTheFrontEndSets()
		{
			var rubicon = await Started.Value;
			// Binding port 0 on loopback makes the system pick a free port. The probe then stops
			// so that the HttpListener can take that port.
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			using var listener = new System.Net.HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			// The API client comes from the container that the engine start filled, so it follows
			// the settings the updater sets.
			var client = Container.Resolve<ZalreRia.HttpApiClient.BritezaHttpApiClient>();
			// Sends one GET for the relative "status" endpoint and accepts it on the listener.
			// Closing the response lets the client's task finish. The result is the raw request
			// URL and the sessionToken header.
			async Task<string> Received()
			{
				var sent = client.GetAsync("status");
				var context = await listener.GetContextAsync();
				context.Response.Close();
				await sent;
				return $"{context.Request.RawUrl} {context.Request.Headers["sessionToken"]}";
			}

			var updater = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Infrastructure.NetworkSettingsUpdater");
			await Call(updater, "setApiConfig", $"http://127.0.0.1:{port}/api/", "v1");
			await Call(updater, "setInstanceUrl", $"http://127.0.0.1:{port}/school/");
			// The login sets the session whose id reaches the request as the sessionToken header.
			await Call(updater, "setStudentLogin", Js(("institutionId", "school-7"), ("sessionId", "session-42")));
			// a relative endpoint goes to the institution's server, with the session's headers
			Assert.Equal("/school/status session-42", await Received());
			// a proxy set later carries the next request, which then names the whole address
			await Call(updater, "setProxyAddress", "127.0.0.1", port);
			// The proxy is the same listener, so the request line now carries the absolute URL.
			Assert.Equal($"http://127.0.0.1:{port}/school/status session-42", await Received());
		}

		[Fact]
		public async Task ErrorPathsTheEntryObjectChecks()
		{
			var rubicon = await Started.Value;
			// The entry object, already started, throws InvalidOperationException for this
			// Initialize call.
			await Assert.ThrowsAsync<InvalidOperationException>(() => rubicon.Initialize(Js(("processType", "Renderer"), ("productType", "Classic"))));
			// An unknown type name is refused with InvalidOperationException.
			await Assert.ThrowsAsync<InvalidOperationException>(() => rubicon.CreateObject(CreateItemParameters("PelteMex.Rubicon.Input.NoSuchItem")));
			var missingSync = CreateItemParameters("PelteMex.Rubicon.Input.VirtualScreenModelItem");
			missingSync.Remove("sync");
			// Without the "sync" key, creation fails with KeyNotFoundException.
			await Assert.ThrowsAsync<KeyNotFoundException>(() => rubicon.CreateObject(missingSync));
		}

		[Fact]
		public void AnUnknownServiceIsLeftOutAndTheRegistrationsCompleteOnce()
		{
			IContainer container = null;
			// The last callback receives the built container and keeps it for the checks below.
			var builder = new RegistrationBuilder(ElectronProcessType.Main, global::PelteMex.Interfaces.ProductType.Classic, false, true, _ => { }, (c, _) => container = c);
			// A service name the builder does not know is skipped without an error.
			builder.Register("NoSuchService", Js());
			builder.Register("HttpService", Services()["HttpService"]);
			// Complete builds the container, hands it to the callback and sets the keyboard
			// factory's instance.
			builder.Complete(Fn(_ => null));

			Assert.True(container.IsRegistered<IHttpService>());
			// the atoms reach the registered keyboard controller through the factory
			Assert.IsType<OnScreenKeyboardController>(global::PelteMex.Rubicon.Input.OnScreenKeyboardFactory.Instance);
			// the container builder builds once
			Assert.Throws<InvalidOperationException>(() => builder.Complete(Fn(_ => null)));
		}
	}
}
