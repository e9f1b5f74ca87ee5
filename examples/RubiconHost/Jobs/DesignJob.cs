using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Rubicon.Electron;
using static RubiconHost.Host;

namespace RubiconHost.Jobs
{
	/// <summary>
	/// Design: a button is dropped from the design tools onto a saved activity's first page, its label, colours and
	/// action (its Selected script) are set, it is dragged elsewhere, the move is undone and redone, and the page is
	/// saved and opened again, through the activity manager's, designer's, script and input proxies.
	/// </summary>
	public static class DesignJob
	{
		/// <summary>The button tool dropped on the open page, as the front end's tool palette drags it; the new button's id.</summary>
		public static async Task<string> DropButtonAsync(object manager, object designer)
		{
			await Call(designer, "setCurrentTool", "Button");
			await Call(await Call(manager, "getInputInterface"), "dragDrop", Js(("x", 203), ("y", 151)), Js(("type", "draggable/DesignTool"), ("id", "Button")));
			var button = Net(((IEnumerable<object>)await Call(designer, "getSelectedAtoms")).Single());
			Console.WriteLine($"dropped the button tool -> {button["type"]} {button["atomId"]} selected, tool now {Show(await Call(designer, "getCurrentTool"))}");
			return (string)button["atomId"];
		}

		static Task<object> Mouse(object input, string what, int x, int y) =>
			Call(input, what, Js(("x", x), ("y", y), ("button", 0), ("buttons", what == "mouseUp" ? 0 : 1), ("clicks", 1)));

		public static async Task RunAsync(RubiconObject rubicon)
		{
			var file = await ActivityJob.CreateAsync(rubicon, "design");
			var manager = await ActivityJob.OpenAsync(rubicon, file, "Design");
			var designer = await Call(manager, "getDesignerInterface");
			var id = await DropButtonAsync(manager, designer);
			var values = (IEnumerable<object>)await Call(designer, "setAtomValues", new object[] { Js(("atomId", id), ("changes", new object[] {
				Js(("name", "Text"), ("value", "Hello"), ("type", "Text")), Js(("name", "BgColor"), ("value", "#FF0000"), ("type", "BgColor")),
				Js(("name", "BorderColor"), ("value", "#0000FF"), ("type", "BorderColor")) })) }, "AddProperty");
			Console.WriteLine($"setAtomValues Text, BgColor, BorderColor -> {values.Count()} atom, label {Show(await Call(designer, "getAtomTextPlain", id))}");
			var properties = ((IEnumerable<object>)Net(await Call(designer, "getAtom", id))["propertyValues"]).Select(Net).ToList();
			Console.WriteLine($"getAtom -> {properties.Count} properties: " + string.Join(", ", properties.Take(5).Select(p => $"{p["name"]} {Show(p["value"])}")) + ", …");
			var scripts = await Call(manager, "getAtomScriptInterface");
			Console.WriteLine($"setScript Selected -> {Show(await Call(scripts, "setScript", id, "Selected", "SpeakText(\"Hello\")"))}, getScript -> {Show(await Call(scripts, "getScript", id, "Selected"))}");
			await ActivityJob.DrawAsync(manager, false);

			// dragged 100 pixels right and 50 down in the window (the page is drawn at twice its size)
			var input = await Call(manager, "getInputInterface");
			await Mouse(input, "mouseDown", 203, 151);
			await Mouse(input, "mouseMove", 253, 176);
			await Mouse(input, "mouseMove", 303, 201);
			await Mouse(input, "mouseUp", 303, 201);
			Console.WriteLine("dragged ->");
			await ActivityJob.DrawAsync(manager, true);
			Console.WriteLine($"undo -> {Show(await Call(designer, "undo"))}");
			await ActivityJob.DrawAsync(manager, true);
			Console.WriteLine($"redo -> {Show(await Call(designer, "redo"))}");
			await ActivityJob.DrawAsync(manager, true);

			Console.WriteLine($"hasUnsavedChanges -> {Show(await Call(designer, "hasUnsavedChanges"))}");
			await Call(designer, "saveOpenPages");
			Console.WriteLine($"saveOpenPages -> hasUnsavedChanges {Show(await Call(designer, "hasUnsavedChanges"))}");
			await Call(manager, "dispose");

			manager = await ActivityJob.OpenAsync(rubicon, file, "Use");
			id = (string)(await ActivityJob.DrawAsync(manager, false)).Select(Net).Last(a => (string)a["atomType"] == "Button")["atomId"];
			Console.WriteLine($"label {Show(await Call(await Call(manager, "getDesignerInterface"), "getAtomTextPlain", id))}, " +
				$"getScript Selected -> {Show(await Call(await Call(manager, "getAtomScriptInterface"), "getScript", id, "Selected"))}");
			await Call(manager, "dispose");
		}
	}
}
