using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Activities: an activity is loaded, drawn, its pages added, renamed, duplicated, moved and
	/// removed; a button is dropped from the design tools, relabelled, recoloured, undone and redone;
	/// then the activity runs and is left, all through the activity manager's and designer's proxies.
	/// </summary>
	public static class ActivitiesJob
	{
		static IEnumerable<IDictionary<string, object>> Nodes(object node) =>
			new[] { Net(node) }.Concat(((IEnumerable<object>)Net(node)["children"] ?? new object[0]).SelectMany(Nodes));

		public static async Task RunAsync(RubiconObject rubicon)
		{
			// the window the activity fills, as the renderer reports its layout
			var input = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			await Call(input, "setWindowLayout", 800, 600, 0, 0);
			// a new, empty activity file, as the front end's new-activity dialog leaves it
			var file = Path.Combine(Folder, "board-" + Guid.NewGuid().ToString("N") + ".mpa");
			ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = file, Type = ProjectSys.ProjectFileType.Activity }).Close();

			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", file, "Design", true);
			var home = await Call(manager, "addPage", "Home", 400, 300);
			var surface = await Call(manager, "getDrawingSurfaceInterface");
			var drawn = (IEnumerable<object>)await Call(surface, "getAtomsToRender", false);
			Console.WriteLine($"getAtomsToRender -> {string.Join(", ", drawn.Select(d => Net(d)["atomType"]))}");
			await Call(surface, "renderingComplete", 3);

			var second = await Call(manager, "addPage", "Second", 400, 300);
			Console.WriteLine($"renamePage -> {Show(await Call(manager, "renamePage", second, "Games"))}, duplicatePage -> {Show(await Call(manager, "duplicatePage", home, "Games"))}, " +
				$"movePageDown -> {Show(await Call(manager, "movePageDown", home, second))}, removePage -> {Show(await Call(manager, "removePage", second))}");
			Console.WriteLine($"pages -> {string.Join(", ", Nodes(await Call(manager, "getActivityTree", false)).Where(n => (string)n["type"] == "Page").Select(n => n["name"]))}");
			Console.WriteLine($"openPage -> {Show(await Call(manager, "openPage", home))}, hasPreviousPage -> {Show(await Call(manager, "hasPreviousPage"))}");

			var designer = await Call(manager, "getDesignerInterface");
			await Call(designer, "setCurrentTool", "Button");
			await Call(await Call(manager, "getInputInterface"), "dragDrop", Js(("x", 203), ("y", 151)), Js(("type", "draggable/DesignTool"), ("id", "Button")));
			var button = Net(((IEnumerable<object>)await Call(designer, "getSelectedAtoms")).Single());
			Console.WriteLine($"dropped the button tool -> {button["type"]} selected, tool now {Show(await Call(designer, "getCurrentTool"))}");
			await Call(designer, "setAtomValues", new object[] { Js(("atomId", button["atomId"]), ("changes", new object[] {
				Js(("name", "Text"), ("value", "Go"), ("type", "Text")), Js(("name", "BgColor"), ("value", "#FF0000"), ("type", "BgColor")) })) }, "AddProperty");
			Console.WriteLine($"label -> {Show(await Call(designer, "getAtomTextPlain", button["atomId"]))}");
			Console.WriteLine($"undo -> {Show(await Call(designer, "undo"))}, label {Show(await Call(designer, "getAtomTextPlain", button["atomId"]))}; " +
				$"redo -> {Show(await Call(designer, "redo"))}, label {Show(await Call(designer, "getAtomTextPlain", button["atomId"]))}");
			await Call(designer, "setZoom", 1.5f);
			Console.WriteLine($"isValidObjectName(\"\") -> {Show(await Call(designer, "isValidObjectName", ""))}");
			await Call(designer, "saveOpenPages");
			await Call(designer, "compactFileIfNeeded", false);
			Console.WriteLine($"contentType -> {Show(await Call(manager, "getContentType"))}, variables -> {Show(await Call(await Call(manager, "getProjectVariableInterface"), "getVariables"))}");

			await Invoke(manager, "invokeAddEvent", Js(("eventName", "ExitRequest"), ("handler", Fn(a => { Console.WriteLine($"host: exit request {Show(a)}"); return null; }))));
			await Call(manager, "setApplicationMode", "Use", home);
			await Call(manager, "exitRunMode", true);
			await Call(manager, "dispose");
		}
	}
}
