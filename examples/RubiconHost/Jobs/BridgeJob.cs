using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// The bridge: the start has registered services with host callbacks and passed complete a host
	/// function that .NET called; here engine objects are created by name and driven through their proxies.
	/// </summary>
	public static class BridgeJob
	{
		static Task<object> Get(object proxy, string name) => Invoke(proxy, "invokeGet", Js(("propertyName", name)));

		static Task<object> Set(object proxy, string name, object value) => Invoke(proxy, "invokeSet", Js(("propertyName", name), ("value", value)));

		public static async Task RunAsync(RubiconObject rubicon)
		{
			// a screen item built from the host's nested rectangle and its flags as an array, the way the renderer injects one
			var item = await rubicon.CreateObject(Js(("assemblyName", "PelteMex.Rubicon"), ("typeName", "PelteMex.Rubicon.Input.VirtualScreenModelItem"),
				("parameters", new object[] { Js(("x", 10), ("y", 20), ("width", 200), ("height", 50)), new object[] { "IsSelectable", "IsTarget" } }),
				("sync", true), ("contextName", null)));
			Console.WriteLine($"createObject VirtualScreenModelItem -> properties {Show(((IDictionary<string, object>)item)["properties"])}");

			var token = await Invoke(item, "invokeAddEvent", Js(("eventName", "Highlight"),
				("handler", Fn(a => { Console.WriteLine($"host: highlight event {Show(a)}"); return null; }))));
			await Set(item, "highlightColor", "#ff8000");
			Console.WriteLine($"get highlightColor -> {Show(await Get(item, "highlightColor"))}");
			Console.WriteLine($"get boundingBox -> {Show(await Get(item, "boundingBox"))}");
			Console.WriteLine($"get flags -> {Show(await Get(item, "flags"))}");
			await Set(item, "highlighted", true);
			await Invoke(item, "invokeRemoveEvent", Js(("eventToken", token)));
			await Set(item, "highlighted", false);
			Console.WriteLine("removed the handler: no event for the second set");

			// an object whose constructor arguments all come from the container, made in an asynchronous call
			var factory = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory");
			var inputManager = await Call(factory, "factory");
			var injected = await Call(inputManager, "addInjectedScreenModelItem", 5, 5, 40, 40, "menu-button", null);
			Console.WriteLine($"addInjectedScreenModelItem -> externalId {Show(await Get(injected, "externalId"))}, flags {Show(await Get(injected, "flags"))}");
			await Call(inputManager, "removeInjectedScreenModelItem", "menu-button");

			// enums and colours both ways through the eye-tracking settings the input manager hands out;
			// its change event carries the settings object back as a proxy
			var eyeTracking = await Call(inputManager, "eyeTrackingSettings");
			var changed = await Invoke(eyeTracking, "invokeAddEvent", Js(("eventName", "SettingsChanged"),
				("handler", (Func<object, Task<object>>)(async a =>
				{
					Console.WriteLine($"host: settings changed, dwell time from the proxy it carries {await Call(((object[])a)[0], "getDwellTime")}");
					return null;
				}))));
			await Call(eyeTracking, "setActivationMethod", "SwitchOrDwell");
			Console.WriteLine($"getActivationMethod -> {Show(await Call(eyeTracking, "getActivationMethod"))}");
			await Call(eyeTracking, "setFeedbackColor", "#3366ccff");
			Console.WriteLine($"getFeedbackColor -> {Show(await Call(eyeTracking, "getFeedbackColor"))}");
			await Invoke(eyeTracking, "invokeRemoveEvent", Js(("eventToken", changed)));

			// an async method with a nested object from the host
			var speech = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.TTS.TextToSpeechInterface");
			var voices = (object[])await Call(speech, "getVoiceList");
			Console.WriteLine($"getVoiceList -> {string.Join(", ", voices.Select(v => ((IDictionary<string, object>)v)["displayName"]))}");
			Console.WriteLine($"removeVoice (a voice the engine does not have) -> {Show(await Call(speech, "removeVoice", Js(("voiceKey", "host-voice"), ("displayName", "Host"))))}");
		}
	}
}
