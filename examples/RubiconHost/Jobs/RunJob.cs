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
	/// A board runs: a button's script inserts text into the message window and speaks it, and a
	/// second button's script, calling an action the engine has not got, reports its error.
	/// </summary>
	public static class RunJob
	{
		/// <summary>The page the jobs build in the designer, then run: its proxies and atoms by label.</summary>
		public class Board
		{
			public object Manager, Designer, Surface, Input;
			public string MessageWindow;
			public Dictionary<string, string> Buttons = new Dictionary<string, string>();
			public object Home;
		}

		static async Task<string> Drop(Board board, string tool, int x, int y)
		{
			await Call(board.Designer, "setCurrentTool", tool);
			await Call(board.Input, "dragDrop", Js(("x", x), ("y", y)), Js(("type", "draggable/DesignTool"), ("id", tool)));
			return (string)Net(((IEnumerable<object>)await Call(board.Designer, "getSelectedAtoms")).Single())["atomId"];
		}

		/// <summary>
		/// A new activity with one page holding a message window and a button a script, placed from
		/// the design tools, labelled through the atom values and scripted through the script editor's
		/// interface; then saved and run.
		/// </summary>
		public static async Task<Board> BuildAsync(RubiconObject rubicon, string tool, params (string Label, string Script)[] buttons)
		{
			// the front end tells speech the language it speaks
			await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.TTS.TextToSpeechInterface"), "setSpeechLanguage", "en-US");
			var input = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			await Call(input, "setWindowLayout", 800, 600, 0, 0);
			var file = Path.Combine(Folder, "board-" + Guid.NewGuid().ToString("N") + ".mpa");
			ProjectSys.MpsManager.CreateProjecManager(new ProjectSys.NewProjectData { DestFilename = file, Type = ProjectSys.ProjectFileType.Activity }).Close();

			var board = new Board { Manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager") };
			await Call(board.Manager, "loadActivity", file, "Design", true);
			board.Home = await Call(board.Manager, "addPage", "Home", 400, 300);
			board.Designer = await Call(board.Manager, "getDesignerInterface");
			board.Surface = await Call(board.Manager, "getDrawingSurfaceInterface");
			board.Input = await Call(board.Manager, "getInputInterface");
			var scripts = await Call(board.Manager, "getAtomScriptInterface");

			board.MessageWindow = await Drop(board, "MessageWindow", 40, 40);
			// pressed in use, the message window speaks its text
			await Call(board.Designer, "setAtomValues", new object[] { Js(("atomId", board.MessageWindow), ("changes", new object[] {
				Js(("name", "ResponseType"), ("value", "Speak"), ("type", "Generic")) })) }, "AddProperty");
			for (int i = 0; i < buttons.Length; i++)
			{
				var id = await Drop(board, tool, 40 + 250 * i, 300);
				await Call(board.Designer, "setAtomValues", new object[] { Js(("atomId", id), ("changes", new object[] {
					Js(("name", "Text"), ("value", buttons[i].Label), ("type", "Text")) })) }, "AddProperty");
				await Call(scripts, "setScript", id, "Selected", buttons[i].Script);
				board.Buttons[buttons[i].Label] = id;
			}
			await Call(board.Designer, "saveOpenPages");
			await Call(board.Manager, "setApplicationMode", "Use", board.Home);
			return board;
		}

		/// <summary>The render data of the page as the front end draws it.</summary>
		public static async Task<List<IDictionary<string, object>>> Render(Board board) =>
			((IEnumerable<object>)await Call(board.Surface, "getAtomsToRender", false)).Select(Net).ToList();

		/// <summary>Idle time for the engine, as the front end's animation frames give it, until the scripts are done.</summary>
		public static async Task Idle(Board board, int frames = 20)
		{
			for (int i = 0; i < frames; i++)
			{
				await Call(board.Surface, "appIdle", 50);
				await Task.Delay(50);
			}
		}

		/// <summary>A press and release of the pointer at the middle of the atom, in the window's pixels.</summary>
		public static async Task Click(Board board, string label)
		{
			var items = await Render(board);
			var atom = RunningButtons(items).ElementAt(board.Buttons.Keys.ToList().IndexOf(label));
			var page = items.Single(i => (string)i["atomType"] == "Page");
			var rect = Net(atom["rect"]);
			var scale = Net(page["scale"]);
			double Middle(string at, string size, string axis) => (Convert.ToDouble(rect[at]) + Convert.ToDouble(rect[size]) / 2) * Convert.ToDouble(scale[axis]);
			await ClickAt(board, (int)Middle("x", "width", "x"), (int)Middle("y", "height", "y"));
		}

		/// <summary>The page is opened anew to run, so its buttons are found by kind and order.</summary>
		public static IEnumerable<IDictionary<string, object>> RunningButtons(IEnumerable<IDictionary<string, object>> items) =>
			items.Where(i => (string)i["atomType"] == "Button").OrderBy(i => (int)i["zOrder"]);

		public static async Task ClickAt(Board board, int x, int y)
		{
			var at = Js(("x", x), ("y", y), ("button", 0), ("buttons", 1));
			await Call(board.Input, "mouseDown", at);
			at["buttons"] = 0;
			await Call(board.Input, "mouseUp", at);
		}

		/// <summary>The message window's text as drawn, and the words under its highlight shapes.</summary>
		public static (string Text, string[] Highlighted) MessageWindowText(IEnumerable<IDictionary<string, object>> items)
		{
			var shapes = ((IEnumerable<object>)items.Single(i => (string)i["atomType"] == "MessageWindow")["text"]).Select(Net).ToList();
			var text = shapes.Where(t => (string)t["type"] == "Text").ToList();
			string Under(IDictionary<string, object> mark)
			{
				var at = Net(mark["rect"]);
				return string.Concat(text.Select(t =>
				{
					var r = Net(t["rect"]);
					var chars = (string)t["text"];
					var advance = Convert.ToDouble(r["width"]) / chars.Length;
					int from = (int)Math.Round((Convert.ToDouble(at["x"]) - Convert.ToDouble(r["x"])) / advance), to = from + (int)Math.Round(Convert.ToDouble(at["width"]) / advance);
					return chars.Substring(Math.Clamp(from, 0, chars.Length), Math.Clamp(to, 0, chars.Length) - Math.Clamp(from, 0, chars.Length));
				})).Trim();
			}
			return (string.Join("", text.Select(t => t["text"])), shapes.Where(t => (string)t["type"] == "Rect").Select(Under).ToArray());
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			var board = await BuildAsync(rubicon, "Button", ("Hello", "InsertText(\"hello there\")\nSpeakText(GetMessageWindowText())"), ("Broken", "InsertText(\"oops\")\nSpeakTxt(\"oops\")"));
			Console.WriteLine($"built: a message window and buttons {string.Join(", ", board.Buttons.Select(b => $"{b.Key} ({b.Value})"))}; running");

			await Click(board, "Hello");
			// the script's speech runs on to its end
			await Idle(board, 60);
			Console.WriteLine($"pressed Hello -> message window \"{MessageWindowText(await Render(board)).Text}\"");

			// pressed, the message window speaks its text; the stand-in's word events move its highlight
			await ClickAt(board, 200, 100);
			var spoken = new List<string>();
			for (int i = 0; i < 100 && !(spoken.Count > 0 && spoken[^1] == ""); i++)
			{
				await Call(board.Surface, "appIdle", 50);
				await Task.Delay(30);
				var updates = ((IEnumerable<object>)await Call(board.Surface, "getAtomsToRender", true)).Select(Net).ToList();
				if (updates.Any(u => (string)u["atomType"] == "MessageWindow"))
					spoken.Add(string.Join(" ", MessageWindowText(updates).Highlighted));
			}
			Console.WriteLine($"pressed the message window -> highlighted word by word: {Show(spoken)}");

			await Click(board, "Broken");
			await Idle(board);
			Console.WriteLine($"pressed Broken -> message window \"{MessageWindowText(await Render(board)).Text}\" (the script's error is the engine's \"Script:\" line above)");
		}
	}
}
