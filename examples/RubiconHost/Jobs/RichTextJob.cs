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
	/// The rich text editor an open activity hands out: text is typed through its input interface,
	/// selected with the keyboard, centred, the selection made bold, coloured and enlarged, the last undone and redone, and
	/// comes back as marked-up text and render data.
	/// </summary>
	public static class RichTextJob
	{
		static async Task Type(object input, params string[] keys)
		{
			foreach (var key in keys)
				await Call(input, "keyDown", key.Length == 1 ? Js(("key", key)) : Js(("key", key), ("code", key), ("shiftKey", true)));
		}

		public static async Task RunAsync(RubiconObject rubicon)
		{
			var input = await Call(await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Input.InputManagerFactory"), "factory");
			await Call(input, "setWindowLayout", 800, 600, 0, 0);
			var manager = await CreateObject(rubicon, "PelteMex.Rubicon", "PelteMex.Rubicon.Activities.ActivityManager");
			await Call(manager, "loadActivity", NewActivity("notes").GetFileName(), "Design", true);

			var editor = await Call(manager, "getRichTextEditorInterface");
			// the toolbar follows the properties at the cursor
			var changes = 0;
			IDictionary<string, object> toolbar = null;
			await Invoke(editor, "invokeAddEvent", Js(("eventName", "TextPropsChanged"), ("handler", Fn(a => { changes++; toolbar = Net(((object[])a)[0]); return null; }))));
			await Call(editor, "loadEditor", "", null);
			// shown in the window whose layout the renderer reported, and drawn
			var surface = await Call(editor, "getDrawingSurfaceInterface");
			await Call(surface, "onMainWindowCreated");
			await Call(surface, "getAtomsToRender", false);
			var keys = await Call(editor, "getInputInterface");
			await Type(keys, "Hello world".Select(c => c.ToString()).ToArray());
			Console.WriteLine($"typed -> {Show(await Call(editor, "getContentText"))}");
			await Call(editor, "setHorizontalJustification", "Center");

			await Type(keys, Enumerable.Repeat("ArrowLeft", 5).ToArray());
			await Call(editor, "toggleBold");
			await Call(editor, "setSelectedTextColor", "#cc0000ff");
			await Call(editor, "setSelectedTextFontSize", 28f);
			Console.WriteLine($"formatted -> {Show(await Call(editor, "getMarkedUpText"))}");
			var props = Net(await Call(editor, "getTextProps"));
			Console.WriteLine($"the selection \"world\" made bold, red, 28 -> getTextProps bold {props["bold"]}, size {props["fontSize"]}, colour {Show(props["textColor"])}; " +
				$"{changes} TextPropsChanged events, the last: bold {toolbar["bold"]}, size {toolbar["fontSize"]}");
			await Call(editor, "undo");
			Console.WriteLine($"undo -> {Show(await Call(editor, "getMarkedUpText"))}");
			await Call(editor, "redo");
			Console.WriteLine($"redo -> {Show(await Call(editor, "getMarkedUpText"))}");

			var drawn = ((IEnumerable<object>)await Call(surface, "getAtomsToRender", true)).Select(Net).Single(r => (string)r["atomType"] == "MessageWindow");
			Console.WriteLine($"getAtomsToRender -> MessageWindow {Show(drawn["rect"])}: " +
				string.Join(", ", ((IEnumerable<object>)drawn["text"]).Select(Net).Select(t => Show(t))));
			await Call(editor, "dispose");
			await Call(manager, "dispose");
		}
	}
}
