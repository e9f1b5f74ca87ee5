using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>The bridge: engine objects created by name and driven through their proxies.</summary>
	public static class BridgeJob
	{
		public static async Task RunAsync(RubiconObject rubicon)
		{
			// a screen item built from the host's rectangle and flags, the way the renderer injects one
			var item = await rubicon.CreateObject(Js(("assemblyName", "PelteMex.Rubicon"), ("typeName", "PelteMex.Rubicon.Input.VirtualScreenModelItem"),
				("parameters", new object[] { Js(("x", 10), ("y", 20), ("width", 200), ("height", 50)), new object[] { "IsSelectable", "IsTarget" } }),
				("sync", true), ("contextName", null)));
			Console.WriteLine($"createObject -> properties {Show(((IDictionary<string, object>)item)["properties"])}");

			var token = await Invoke(item, "invokeAddEvent", Js(("eventName", "Highlight"),
				("handler", Fn(a => { Console.WriteLine($"host: highlight event {Show(a)}"); return null; }))));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlightColor"), ("value", "#ff8000")));
			Console.WriteLine($"get highlightColor -> {Show(await Invoke(item, "invokeGet", Js(("propertyName", "highlightColor"))))}");
			Console.WriteLine($"get boundingBox -> {Show(await Invoke(item, "invokeGet", Js(("propertyName", "boundingBox"))))}");
			Console.WriteLine($"get flags -> {Show(await Invoke(item, "invokeGet", Js(("propertyName", "flags"))))}");
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", true)));
			await Invoke(item, "invokeRemoveEvent", Js(("eventToken", token)));
			await Invoke(item, "invokeSet", Js(("propertyName", "highlighted"), ("value", false)));
			Console.WriteLine("removed the handler: no event for the second set");

			// the engine's input manager hands back its own screen items as proxies
			var factory = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory");
			var inputManager = await Call(factory, "factory");
			var injected = await Call(inputManager, "addInjectedScreenModelItem", 5, 5, 40, 40, "menu-button", null);
			Console.WriteLine($"addInjectedScreenModelItem -> externalId {Show(await Invoke(injected, "invokeGet", Js(("propertyName", "externalId"))))}, flags {Show(await Invoke(injected, "invokeGet", Js(("propertyName", "flags"))))}");
			await Call(inputManager, "removeInjectedScreenModelItem", "menu-button");
		}
	}
}
