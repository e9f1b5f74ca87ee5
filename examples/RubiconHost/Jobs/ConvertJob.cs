using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using PelteMex.TitanConverter;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// A legacy board package of two linked boards is converted into an open activity through its
	/// converter's proxy; the activity is loaded again to run, its pages and buttons' scripts are read,
	/// and its link button is pressed through the input path.
	/// </summary>
	public static class ConvertJob
	{
		/// <summary>One board in the board library stand-in's layout: buttons of a label and one action.</summary>
		static byte[] Board(string name, params (string Label, TitanActionEnum Action, string Argument)[] buttons)
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream, Encoding.UTF8);
			w.Write(Encoding.ASCII.GetBytes("TBRD")); w.Write(1); w.Write(name); w.Write(800); w.Write(600);
			w.Write(buttons.Length);
			var x = 0;
			foreach (var button in buttons)
			{
				w.Write((byte)TitanButtonType.Action); w.Write(0); w.Write(x += 150); w.Write(100); w.Write(120); w.Write(120); w.Write(button.Label);
				w.Write(1);
				w.Write((byte)TitanItemEnum.Text); w.Write(0); w.Write(0); w.Write(0); w.Write(120); w.Write(30); w.Write(button.Label);
				w.Write(1);
				w.Write((int)button.Action); w.Write(0L); w.Write(button.Argument);
			}
			w.Write(0);
			w.Flush();
			return stream.ToArray();
		}

		static async Task<IEnumerable<IDictionary<string, object>>> Buttons(object manager) =>
			((IEnumerable<object>)await Call(await Call(manager, "getDrawingSurfaceInterface"), "getAtomsToRender", false)).Select(Net).Where(a => (string)a["atomType"] == "Button");

		public static async Task RunAsync(RubiconObject rubicon)
		{
			await Call(await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory"), "setWindowLayout", 800, 600, 0, 0);
			// the package the user picks: two boards, the first linking to the second
			var package = Path.Combine(Folder, "UserDocumentsPath", "boards.zip");
			using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
			{
				foreach (var (name, board) in new[] {
					("home.bm2", Board("home", ("Hello", TitanActionEnum.Speak, "Hello there"), ("More", TitanActionEnum.ChangeBoard, "more.bm2"))),
					("more.bm2", Board("more", ("Back", TitanActionEnum.Return, ""))) })
				{
					using var entry = zip.CreateEntry("boards/" + name).Open();
					entry.Write(board, 0, board.Length);
				}
			}
			Console.WriteLine($"package {package}: home.bm2 (Hello: speak, More: link to more.bm2), more.bm2 (Back: return)");

			// an empty activity to convert into, as the front end's import dialog opens one
			var file = Path.Combine(Folder, "UserProjectsPath", "converted.mpa");
			ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = file, Type = ProjectSys.ProjectFileType.Activity }).Close();
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", file, "Design", true);
			var converter = await Call(manager, "getActivityConverterInterface");
			var completed = new TaskCompletionSource<object>();
			var steps = new List<string>();
			await Invoke(converter, "invokeAddEvent", Js(("eventName", "ConvertActivityProgress"), ("handler", Fn(a => { steps.Add(Show(((object[])a)[0])); return null; }))));
			await Invoke(converter, "invokeAddEvent", Js(("eventName", "ConvertActivityCompletion"), ("handler", Fn(a => { completed.TrySetResult(a); return null; }))));
			await Call(converter, "convertActivity", package);
			var completion = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
			Console.WriteLine($"convertActivity -> {steps.Count} progress events, last {steps.LastOrDefault()}; completion {Show(completion)}");

			await Call(manager, "loadActivity", file, "Use", true);
			var pages = Nodes(await Call(manager, "getActivityTree", false)).Where(n => (string)n["type"] == "Page").ToList();
			Console.WriteLine($"pages -> {string.Join(", ", pages.Select(p => p["name"]))}");
			var (scripts, designer) = (await Call(manager, "getAtomScriptInterface"), await Call(manager, "getDesignerInterface"));
			foreach (var page in pages)
			{
				await Call(manager, "openPage", page["id"]);
				foreach (var button in await Buttons(manager))
					Console.WriteLine($"  {page["name"]}: button {Show(await Call(designer, "getAtomTextPlain", button["atomId"]))}, Selected script -> {Show(await Call(scripts, "getScript", button["atomId"], "Selected"))}");
			}

			// the link button pressed in its middle, where the renderer drew it: its rectangle is in its page's, scaled to the window
			await Call(manager, "openPage", pages[0]["id"]);
			var changes = 0;
			await Invoke(manager, "invokeAddEvent", Js(("eventName", "PageChange"), ("handler", Fn(_ => { changes++; return null; }))));
			var drawn = ((IEnumerable<object>)await Call(await Call(manager, "getDrawingSurfaceInterface"), "getAtomsToRender", false)).Select(Net).ToList();
			var link = drawn.Last(a => (string)a["atomType"] == "Button");
			var (rect, drawnPage) = (Net(link["rect"]), drawn.Single(a => (string)a["atomId"] == (string)link["parentAtomId"]));
			var (scale, origin) = (Net(drawnPage["scale"]), Net(drawnPage["rect"]));
			var at = Js(("x", (int)((int)origin["x"] + ((int)rect["x"] + (int)rect["width"] / 2) * (float)scale["x"])),
				("y", (int)((int)origin["y"] + ((int)rect["y"] + (int)rect["height"] / 2) * (float)scale["y"])), ("button", 0), ("buttons", 1), ("clicks", 1));
			var input = await Call(manager, "getInputInterface");
			await Call(input, "mouseDown", at);
			await Call(input, "mouseUp", at);
			// the front end's render loop gives the engine its idle time, where the button's script runs
			var surface = await Call(manager, "getDrawingSurfaceInterface");
			for (var frame = 0; frame < 20 && changes == 0; frame++)
				await Call(surface, "appIdle", 16);
			var shown = new List<string>();
			foreach (var button in await Buttons(manager))
				shown.Add(Show(await Call(scripts, "getScript", button["atomId"], "Selected")));
			Console.WriteLine($"pressed the link button at {Show(at)} -> {changes} page change, hasPreviousPage {Show(await Call(manager, "hasPreviousPage"))}, " +
				$"the page shown has buttons {string.Join(", ", shown)}");
			await Call(manager, "dispose");
		}

		static IEnumerable<IDictionary<string, object>> Nodes(object node) =>
			new[] { Net(node) }.Concat(((IEnumerable<object>)Net(node)["children"] ?? new object[0]).SelectMany(Nodes));
	}
}
