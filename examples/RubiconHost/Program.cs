// The JavaScript side's part of the engine's start, as the Electron front end does it through EdgeJs
// (neither runs here): JS objects are dictionaries, JS functions are Func<object, Task<object>>,
// arrays are object[]. It drives the engine only through RubiconObject and the proxies it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;

namespace RubiconHost
{
	public static class Program
	{
		static IDictionary<string, object> Js(params (string Key, object Value)[] members) =>
			members.ToDictionary(m => m.Key, m => m.Value);

		static Func<object, Task<object>> Fn(Func<object, object> body) => o => Task.FromResult(body(o));

		static Task<object> Call(object proxy, string methodName, params object[] parameters) =>
			Invoke(proxy, "invokeMethod", Js(("methodName", methodName), ("parameters", parameters)));

		static Task<object> Invoke(object proxy, string invoker, IDictionary<string, object> args) =>
			((Func<object, Task<object>>)((IDictionary<string, object>)proxy)[invoker])(args);

		static string Show(object value) => value switch
		{
			null => "null",
			string s => $"\"{s}\"",
			IDictionary<string, object> d => "{" + string.Join(", ", d.Where(p => p.Value is not Delegate).Select(p => $"{p.Key}: {Show(p.Value)}")) + "}",
			System.Collections.IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]",
			_ => value.ToString()
		};

		public static async Task<int> Main(string[] args)
		{
			var settings = new Dictionary<string, string>();
			var rubicon = new RubiconObject();

			Console.WriteLine($"initialize -> {await rubicon.Initialize(Js(("processType", "Renderer"), ("productType", "Classic")))}");

			var registrationBuilder = await rubicon.CreateRegistrationBuilder(Js(("isTestBuild", true)));
			// the services call back into the front end; these answer as the front end's stores do
			await Call(registrationBuilder, "register", "SettingsService", Js(
				("TryGetSetting", Fn(name => settings.TryGetValue((string)name, out var value)
					? Js(("value", value), ("hasSetting", true))
					: Js(("value", null), ("hasSetting", false)))),
				("SetSetting", Fn(o =>
				{
					var setting = (IDictionary<string, object>)o;
					settings[(string)setting["name"]] = (string)setting["value"];
					Console.WriteLine($"host: setting {setting["name"]} = {setting["value"]}");
					return null;
				}))));
			await Call(registrationBuilder, "complete", Fn(message => { Console.WriteLine($"host: progress {message}"); return null; }));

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
			var factory = await rubicon.CreateObject(Js(("assemblyName", "PelteMex.Rubicon"), ("typeName", "PelteMex.Rubicon.Input.InputManagerFactory"),
				("parameters", null), ("sync", false), ("contextName", "default")));
			var inputManager = await Call(factory, "factory");
			var injected = await Call(inputManager, "addInjectedScreenModelItem", 5, 5, 40, 40, "menu-button", null);
			Console.WriteLine($"addInjectedScreenModelItem -> externalId {Show(await Invoke(injected, "invokeGet", Js(("propertyName", "externalId"))))}, flags {Show(await Invoke(injected, "invokeGet", Js(("propertyName", "flags"))))}");
			await Call(inputManager, "removeInjectedScreenModelItem", "menu-button");
			return 0;
		}
	}
}
