/*
 * Drives one activity through the engine proxies only. CreateAsync sets a window layout, makes an
 * empty activity file, loads it in Design mode, adds two pages, saves them and disposes that
 * manager. OpenAsync loads the file in a fresh manager and opens its first page, and DrawAsync
 * pulls and prints the open page's render data. RunAsync chains these steps, then edits the page
 * list and prints the page names after each edit. The page list always comes from getActivityTree,
 * flattened.
 */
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
	/// An activity: made with two pages, saved, opened again from its file and its first page drawn; then its
	/// pages are walked, added, renamed, duplicated, moved and removed, through the activity manager's proxy.
	/// </summary>
	public static class ActivityJob
	{
		/// <summary>
		/// Depth first, each node before its children; a node whose children value is null counts
		/// as a leaf.
		/// </summary>
		static IEnumerable<IDictionary<string, object>> Nodes(object node) =>
			new[] { Net(node) }.Concat(((IEnumerable<object>)Net(node)["children"] ?? new object[0]).SelectMany(Nodes));

		/// <summary>
		/// Only nodes of type Page are kept, in tree order, so index 0 is the first page.
		/// </summary>
		public static async Task<IDictionary<string, object>[]> PagesAsync(object manager) =>
			Nodes(await Call(manager, "getActivityTree", false)).Where(n => (string)n["type"] == "Page").ToArray();

		static async Task<string> PageNamesAsync(object manager) => string.Join(", ", (await PagesAsync(manager)).Select(p => $"{p["name"]} ({p["id"]})"));

		/// <summary>
		/// An activity file with the pages Home and Second, made as the front end's new-activity dialog leaves an
		/// empty one (in the window the renderer reports), filled through the activity manager and saved.
		/// </summary>
		public static async Task<string> CreateAsync(RubiconObject rubicon, string name)
		{
			// The input manager gets a layout of 800 by 600 at 0,0 before any activity is loaded.
			await Call(await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory"), "setWindowLayout", 800, 600, 0, 0);
			var file = Path.Combine(Folder, "UserProjectsPath", name + ".mpa");
			// The project manager is closed at once, so only the empty file remains for
			// loadActivity to open.
			ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = file, Type = ProjectSys.ProjectFileType.Activity }).Close();
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", file, "Design", true);
			Console.WriteLine($"addPage Home -> {Show(await Call(manager, "addPage", "Home", 400, 300))}, addPage Second -> {Show(await Call(manager, "addPage", "Second", 400, 300))}");
			// The pages are written through the designer interface before the manager is disposed.
			await Call(await Call(manager, "getDesignerInterface"), "saveOpenPages");
			await Call(manager, "dispose");
			return file;
		}

		/// <summary>A fresh activity manager with the file loaded and its first page open.</summary>
		public static async Task<object> OpenAsync(RubiconObject rubicon, string file, string mode)
		{
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", file, mode, true);
			await Call(manager, "openPage", (await PagesAsync(manager))[0]["id"]);
			Console.WriteLine($"loadActivity {Path.GetFileName(file)} ({mode}) -> pages {await PageNamesAsync(manager)}, first open");
			return manager;
		}

		/// <summary>The open page's render data as the renderer asks for it, one line an atom: type, rectangle, colours.</summary>
		public static async Task<object[]> DrawAsync(object manager, bool update)
		{
			var surface = await Call(manager, "getDrawingSurfaceInterface");
			// The atoms are copied into an array so they can still be printed and returned after
			// renderingComplete.
			var drawn = ((IEnumerable<object>)await Call(surface, "getAtomsToRender", update)).ToArray();
			await Call(surface, "renderingComplete", 0);
			foreach (var atom in drawn.Select(Net))
			{
				var rect = Net(atom["rect"]);
				// Missing background or shapes entries become empty lists, so an atom with neither
				// prints only its type, id and rectangle.
				var shapes = ((IEnumerable<object>)(atom.TryGetValue("background", out var background) ? background : null) ?? new object[0]).Select(Net);
				var colours = shapes.Select(s => $"{s["type"]} fill {(s["fill"] == null ? "none" : Net(s["fill"])["color"])} outline {(s["outline"] == null ? "none" : Net(s["outline"])["color"])}");
				var text = string.Concat(((IEnumerable<object>)(atom.TryGetValue("shapes", out var drawn2) ? drawn2 : null) ?? new object[0]).Select(Net).Select(s => s.TryGetValue("text", out var t) ? t : null));
				Console.WriteLine($"  {atom["atomType"]} {atom["atomId"]} at {rect["x"]},{rect["y"]} {rect["width"]}x{rect["height"]}" + (colours.Any() ? ": " + string.Join("; ", colours) : "") + (text.Length > 0 ? $": text \"{text}\"" : ""));
			}
			return drawn;
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			var file = await CreateAsync(rubicon, "two-pages");
			var manager = await OpenAsync(rubicon, file, "Design");
			Console.WriteLine("getAtomsToRender ->");
			await DrawAsync(manager, false);

			var changes = 0;
			// The handler counts PageChange events, so the lines below show how many page changes
			// each move raised.
			await Invoke(manager, "invokeAddEvent", Js(("eventName", "PageChange"), ("handler", Fn(_ => changes++))));
			await Call(manager, "nextPage");
			Console.WriteLine($"nextPage -> {changes} page change, hasNextPage {Show(await Call(manager, "hasNextPage"))}, hasPreviousPage {Show(await Call(manager, "hasPreviousPage"))}");
			await Call(manager, "previousPage");
			Console.WriteLine($"previousPage -> {changes} page changes, hasNextPage {Show(await Call(manager, "hasNextPage"))}, hasPreviousPage {Show(await Call(manager, "hasPreviousPage"))}");

			// The list is taken once, before the edits, so pages[0] and pages[1] keep naming the
			// same two pages through the steps below even as the order changes.
			var pages = await PagesAsync(manager);
			// Its result is passed as the page to renamePage and as the target of movePageDown.
			var third = await Call(manager, "addPage", "Third", 400, 300);
			Console.WriteLine($"addPage Third -> {Show(third)}: {await PageNamesAsync(manager)}");
			Console.WriteLine($"renamePage Third Games -> {Show(await Call(manager, "renamePage", third, "Games"))}: {await PageNamesAsync(manager)}");
			Console.WriteLine($"duplicatePage Home -> {Show(await Call(manager, "duplicatePage", pages[0]["id"], "Home copy"))}: {await PageNamesAsync(manager)}");
			Console.WriteLine($"movePageDown Home after Games -> {Show(await Call(manager, "movePageDown", pages[0]["id"], third))}: {await PageNamesAsync(manager)}");
			Console.WriteLine($"removePage Second -> {Show(await Call(manager, "removePage", pages[1]["id"]))}: {await PageNamesAsync(manager)}");
			await Call(manager, "dispose");
		}
	}
}
