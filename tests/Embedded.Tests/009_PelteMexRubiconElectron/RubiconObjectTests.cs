using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using Xunit;

namespace Embedded.Tests.Electron
{
	// Initialize sets the process-wide callback and event factories, so these run apart from the other tests
	[CollectionDefinition(nameof(RubiconObjectTests), DisableParallelization = true)]
	public class RubiconObjectCollection { }

	/// <summary>Drives the engine as the front end does: dictionaries for JS objects, delegates for JS functions.</summary>
	[Collection(nameof(RubiconObjectTests))]
	public class RubiconObjectTests
	{
		// RubiconObject's state is per process, so every test shares one start
		private static readonly Lazy<Task<RubiconObject>> Started = new(Start);
		private static readonly List<object> Progress = new();

		private static IDictionary<string, object> Js(params (string Key, object Value)[] members) => members.ToDictionary(m => m.Key, m => m.Value);

		private static Func<object, Task<object>> Fn(Func<object, object> body) => o => Task.FromResult(body(o));

		private static Task<object> Invoke(object proxy, string invoker, IDictionary<string, object> args) =>
			((Func<object, Task<object>>)((IDictionary<string, object>)proxy)[invoker])(args);

		private static async Task<RubiconObject> Start()
		{
			var rubicon = new RubiconObject();
			await rubicon.Initialize(Js(("processType", "Renderer"), ("productType", "Classic")));
			var builder = await rubicon.CreateRegistrationBuilder(Js(("isTestBuild", true)));
			await Invoke(builder, "invokeMethod", Js(("methodName", "register"), ("parameters", new object[] { "SettingsService",
				Js(("TryGetSetting", Fn(_ => Js(("value", null), ("hasSetting", false)))), ("SetSetting", Fn(_ => null))) })));
			await Invoke(builder, "invokeMethod", Js(("methodName", "complete"), ("parameters", new object[] { Fn(m => { lock (Progress) Progress.Add(m); return null; }) })));
			return rubicon;
		}

		private static IDictionary<string, object> CreateItemParameters(string typeName) => Js(("assemblyName", "PelteMex.Rubicon"), ("typeName", typeName),
			("parameters", new object[] { Js(("x", 10), ("y", 20), ("width", 200), ("height", 50)), new object[] { "IsSelectable", "IsTarget" } }),
			("sync", true), ("contextName", null));

		[Fact]
		public async Task HostCreatesAnEngineObjectAndDrivesItThroughTheProxy()
		{
			var rubicon = await Started.Value;
			Assert.Contains("Registering services...", Progress);

			var item = await rubicon.CreateObject(CreateItemParameters("PelteMex.Rubicon.Input.VirtualScreenModelItem"));
			Assert.Contains("highlightColor", (IEnumerable<string>)((IDictionary<string, object>)item)["properties"]);
			Assert.Equal(new object[] { "IsSelectable", "IsTarget" }, (IEnumerable<object>)await Invoke(item, "invokeGet", Js(("propertyName", "flags"))));
			Assert.Equal(210, ((IDictionary<string, object>)await Invoke(item, "invokeGet", Js(("propertyName", "boundingBox"))))["right"]);

			var raised = new List<object[]>();
			var token = await Invoke(item, "invokeAddEvent", Js(("eventName", "Highlight"), ("handler", Fn(a => { raised.Add((object[])a); return null; }))));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlightColor"), ("value", "#ff8000")));
			Assert.Equal("#FF8000FF", await Invoke(item, "invokeGet", Js(("propertyName", "highlightColor"))));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", true)));
			await Invoke(item, "invokeRemoveEvent", Js(("eventToken", token)));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", false)));

			Assert.Equal(new object[] { true, "#FF8000FF", "None", false }, Assert.Single(raised));
		}

		[Fact]
		public async Task ErrorPathsTheEntryObjectChecks()
		{
			var rubicon = await Started.Value;
			await Assert.ThrowsAsync<InvalidOperationException>(() => rubicon.Initialize(Js(("processType", "Renderer"), ("productType", "Classic"))));
			await Assert.ThrowsAsync<InvalidOperationException>(() => rubicon.CreateObject(CreateItemParameters("PelteMex.Rubicon.Input.NoSuchItem")));
			var missingSync = CreateItemParameters("PelteMex.Rubicon.Input.VirtualScreenModelItem");
			missingSync.Remove("sync");
			await Assert.ThrowsAsync<KeyNotFoundException>(() => rubicon.CreateObject(missingSync));
		}
	}
}
